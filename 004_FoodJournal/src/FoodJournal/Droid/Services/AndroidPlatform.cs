/*
 * Gives the app name, version, device ID and platform names for Android.
 */
using Android.Content;
using FoodJournal.Framework.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(FoodJournal.Droid.Services.AndroidPlatform))]
namespace FoodJournal.Droid.Services
{
    /// <summary>
    /// The app's and the device's identity on Android.
    /// </summary>
    public class AndroidPlatform : IPlatform
    {
        static Context context => Android.App.Application.Context;

        public string AppName => "FoodJournal";
        /// <summary>
        /// The versionName from the installed package's manifest.
        /// </summary>
        public string AppVersion => context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        /// <summary>
        /// The device's ANDROID_ID from secure settings.
        /// </summary>
        public string UniqueUserID => Android.Provider.Settings.Secure.GetString(context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
        /// <summary>
        /// Xamarin.Forms gives "Android" here.
        /// </summary>
        public string PlatformName => Xamarin.Forms.Device.RuntimePlatform;
        public string VisionPlatform => "android";
        public string EmailIdentifier => "Android";
    }
}
