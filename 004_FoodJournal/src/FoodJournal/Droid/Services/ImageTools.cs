using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using FoodJournal.Framework.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(FoodJournal.Droid.Services.ImageTools))]
namespace FoodJournal.Droid.Services
{
    public class ImageTools : IImageTools
    {
        /// <summary>
        /// Scales the picture so its shorter side is mindimention pixels and writes it as a JPEG, with compression
        /// (0 to 1) as the quality.
        /// </summary>
        public Task<bool> ResizeImage(string infilename, float mindimention, string outfilename, float compression)
        {
            return Task.Run(() =>
            {
                using (var original = BitmapFactory.DecodeFile(infilename))
                {
                    var scale = mindimention / Math.Min(original.Width, original.Height);
                    using (var resized = Bitmap.CreateScaledBitmap(original, (int)(original.Width * scale), (int)(original.Height * scale), true))
                    using (var stream = File.Create(outfilename))
                    {
                        return resized.Compress(Bitmap.CompressFormat.Jpeg, (int)(compression * 100), stream);
                    }
                }
            });
        }
    }
}
