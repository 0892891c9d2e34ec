/*
 * Maps the app's storage folders to paths under its private files directory, creating each folder
 * on every request.
 */
using System.IO;
using FoodJournal.Framework.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(FoodJournal.Droid.Services.SystemPath))]
namespace FoodJournal.Droid.Services
{
    /// <summary>
    /// The app's folders in its private storage; each is created when first asked for.
    /// </summary>
    public class SystemPath : ISystemPath
    {
        static string Folder(string name)
        {
            var path = Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, name);
            // CreateDirectory does nothing if the folder exists, so repeated calls are harmless.
            Directory.CreateDirectory(path);
            return path;
        }

        public string GetDataFolder() => Folder("Data");
        public string GetPictureFolder() => Folder("Pictures");
        public string GetThumbnailFolder() => Folder("Thumbnails");
        /// <summary>
        /// The cache folder is Android's own cache directory and is not created here.
        /// </summary>
        public string GetCacheFolder() => Android.App.Application.Context.CacheDir.AbsolutePath;
        public string GetFoodDBFolder() => Folder("Foods");
    }
}
