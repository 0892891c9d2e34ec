// Stand-in for Plugin.Media on the desktop host: no camera unless a test holds up a picture (Photo), and the plugin's flags say so.
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Full
    }

    public enum CameraDevice
    {
        Rear,
        Front
    }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }

        public string Directory { get; set; }

        public bool AllowCropping { get; set; }

        public CameraDevice DefaultCamera { get; set; }

        public bool SaveToAlbum { get; set; }

        public string Name { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        /// <summary>
        /// What the camera sees (JPEG bytes), set by a test; null: there is no camera.
        /// </summary>
        public static byte[] Photo;

        public bool IsCameraAvailable => Photo != null;

        public bool IsTakePhotoSupported => Photo != null;

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Writes what the camera sees to a new file; with no camera no photo is taken, as when the user cancels.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (Photo == null)
                return Task.FromResult<MediaFile>(null);
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".jpg");
            File.WriteAllBytes(path, Photo);
            return Task.FromResult(new MediaFile(path));
        }
    }
}
