/*
 * Stores, finds and shows the app's photos as JPEG files in the platform picture folder, and falls
 * back to database thumbnails and bundled icons when there is no photo. Every name is built by
 * Prefix, so enumeration can find a subject's photos by file name alone. Init must complete before
 * any photo can be taken, because TakeOne checks CanTakePicture. An entry photo is named with the
 * temp prefix until SaveTempPicture renames it or CancelTempPicture deletes it. Profile changes
 * are announced through MessagingCenter, with the shared instance as sender.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FoodJournal.Framework;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FoodJournal.Helpers;
using Xamarin.Forms;
using Entry = FoodJournal.Framework.Models.Entry;

namespace FoodJournal.BL.Pictures
{
    /// <summary>
    /// Photos of entries, recipes and the profile, kept in the picture folder as "&lt;class&gt;_&lt;name&gt;_&lt;time&gt;.jpg".
    /// A new entry photo is a "tempfile" until the entry is saved; the profile photo ("Profile") is not synced.
    /// </summary>
    public class PictureService : BLService
    {
        public const float ImageCompression = 0.8f;
        const string TempPrefix = "tempfile_";
        const string ProfileFile = "Profile.jpg";
        /// <summary>
        /// Serves only as the sender object of the ProfilePictureChanged messages, because the
        /// methods are static.
        /// </summary>
        static readonly PictureService instance = new PictureService();

        /// <summary>
        /// Stays false until Init has finished, so no photo can be taken before then.
        /// </summary>
        public static bool CanTakePicture { get; private set; }

        static ICameraService Camera => IOCContainer.Resolve<ICameraService>();
        static string PictureFolder => IOCContainer.Resolve<ISystemPath>().GetPictureFolder();
        static string PicturePath(string file) => Path.Combine(PictureFolder, file);
        /// <summary>
        /// A null name, a missing file and a zero-length file all count as no photo.
        /// </summary>
        static bool Exists(string file) => file != null && File.Exists(PicturePath(file)) && new FileInfo(PicturePath(file)).Length > 0;
        /// <summary>
        /// Each character that is not a letter or digit becomes '_', and a null name becomes empty.
        /// For example, Entry and "Mac &amp; Cheese" give "Entry_Mac___Cheese_".
        /// </summary>
        static string Prefix(PhotoClass photoClass, string name) => photoClass + "_" + new string((name ?? "").Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray()) + "_";

        /// <summary>
        /// The method is async void, so callers cannot await it. Device support is checked only
        /// after the camera has initialized successfully.
        /// </summary>
        public static async void Init()
        {
            CanTakePicture = await Camera.Init() && Camera.DeviceSupportsTakingPictures();
        }

        public static async Task<bool> RequestPermissions(bool forAR, Action requestPermissionsFromSetting)
        {
            // When permission is refused, the callback is run so the caller can send the user to
            // the system settings.
            if (await Camera.RequestCameraPermissions(forAR))
                return true;
            requestPermissionsFromSetting?.Invoke();
            return false;
        }

        /// <summary>
        /// Takes a photo when the device can; onTaken gets the new file name. Entry photos start as temp files.
        /// </summary>
        public static void TakePhoto(string name, PhotoClass photoClass, Action requestPermissionsFromSetting, Action<string> onTaken)
        {
            // An entry named "Toast" gives a name like
            // "tempfile_Entry_Toast_<yyyyMMddHHmmss>.jpg". Other classes get the same name without
            // the temp prefix.
            var file = (photoClass == PhotoClass.Entry ? TempPrefix : "") + Prefix(photoClass, name) + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
            TakeOne(file, false, requestPermissionsFromSetting, onTaken);
        }

        /// <summary>
        /// Returns silently when the camera cannot be used or permission is refused. onTaken runs
        /// only when the camera reports success.
        /// </summary>
        static async void TakeOne(string file, bool front, Action requestPermissionsFromSetting, Action<string> onTaken)
        {
            // The permission request runs only when CanTakePicture is true.
            if (!CanTakePicture || !await RequestPermissions(false, requestPermissionsFromSetting))
                return;
            if (await Camera.TakePicture(file, front, PhotoSize.Large))
                onTaken(file);
        }

        public static bool HasProfilePicture => Exists(ProfileFile);
        public static bool ShowProfilePicture => HasProfilePicture || CanTakePicture;
        /// <summary>
        /// Without a stored profile photo, the bundled "profile" image is used.
        /// </summary>
        public static ImageSource GetProfileImage() => HasProfilePicture ? ImageSource.FromFile(PicturePath(ProfileFile)) : ImageFileExtension.GetOne("profile");

        public static void TakeProfilePicture(Action requestPermissionsFromSetting)
        {
            // Uses the front camera and a fixed file name, so a new profile photo overwrites the
            // old one. The callback ignores the name and only announces the change.
            TakeOne(ProfileFile, true, requestPermissionsFromSetting, file => MessagingCenter.Send(instance, "ProfilePictureChanged"));
        }

        public static void DeleteProfilePicture()
        {
            // The change message is sent even when there was no profile photo to delete.
            DeletePhoto(ProfileFile);
            MessagingCenter.Send(instance, "ProfilePictureChanged");
        }

        /// <summary>
        /// Returns null when the file is missing or empty.
        /// </summary>
        public static ImageSource Picture(string file, PhotoSize size) => Exists(file) ? ImageSource.FromFile(PicturePath(file)) : null;

        /// <summary>
        /// A photo of the item when there is one, else its database thumbnail, else the bundled icon of that name ("clock", "note").
        /// </summary>
        public static ImageSource GetItemThumbnail(string image, string picture = null)
        {
            // The order is: a photo file that exists, then the "<image>.png" file in the thumbnail
            // folder, then the bundled image named image. Without a photo or an image name, the
            // result is null.
            if (Exists(picture))
                return ImageSource.FromFile(PicturePath(picture));
            if (string.IsNullOrEmpty(image))
                return null;
            var thumbnail = Path.Combine(IOCContainer.Resolve<ISystemPath>().GetThumbnailFolder(), image + ".png");
            return File.Exists(thumbnail) ? ImageSource.FromFile(thumbnail) : ImageFileExtension.GetOne(image);
        }

        public static bool HasLargeEntryPicture(Entry entry) => Exists(entry?.Picture);

        /// <summary>
        /// Without a photo file, the entry's own image name is tried first, then its item's image
        /// name.
        /// </summary>
        public static ImageSource GetEntryPicture(Entry entry, Action onLoaded) =>
            HasLargeEntryPicture(entry) ? Picture(entry.Picture, PhotoSize.Large) : GetItemThumbnail(entry.Image ?? entry.Item?.Image);

        public static IEnumerable<string> EnumeratePhotos(PhotoClass photoClass, string name) => Enumerate(Prefix(photoClass, name));

        static IEnumerable<string> Enumerate(string prefix)
        {
            // A missing folder gives no photos instead of a directory exception.
            if (!Directory.Exists(PictureFolder))
                return Enumerable.Empty<string>();
            // Empty files are skipped. Names are sorted, so the timestamp suffix puts one
            // subject's photos in the order they were taken. ToList takes a snapshot, so later
            // renames do not affect the result.
            return new DirectoryInfo(PictureFolder).GetFiles(prefix + "*").Where(f => f.Length > 0).Select(f => f.Name).OrderBy(f => f).ToList();
        }

        public static IEnumerable<string> EnumerateEntryPhotos(Entry entry, PhotoClass photoClass)
        {
            // The search pattern matches from the start of the name, so temp files, which begin
            // with "tempfile_", are not found here. Concat adds them without duplicates.
            var photos = EnumeratePhotos(photoClass, entry.Text);
            return photoClass == PhotoClass.Entry ? photos.Concat(TempPhotos(entry)) : photos;
        }

        /// <summary>
        /// The entry photos taken in this visit: temp files of the entry's name, and its picture when that is one.
        /// </summary>
        static List<string> TempPhotos(Entry entry) =>
            Enumerate(TempPrefix + Prefix(PhotoClass.Entry, entry.Text)).Concat(new[] { entry.Picture }.Where(f => f != null && f.StartsWith(TempPrefix) && Exists(f))).Distinct().ToList();

        public static bool HasLargePhoto(PhotoClass photoClass, string name) => EnumeratePhotos(photoClass, name).Any();

        public static void DeletePhoto(string file)
        {
            // A null name is ignored.
            if (file != null)
                FileIO.SyncSafeDelete(PicturePath(file));
        }

        /// <summary>
        /// Keeps the entry's new photos: each temp file gets its lasting name.
        /// </summary>
        public static void SaveTempPicture(Entry entry)
        {
            // TempPhotos is a finished list, so renaming files inside the loop is allowed.
            foreach (var temp in TempPhotos(entry))
            {
                // Removing the prefix gives the lasting name. For example,
                // "tempfile_Entry_Toast_X.jpg" becomes "Entry_Toast_X.jpg".
                var file = temp.Substring(TempPrefix.Length);
                File.Move(PicturePath(temp), PicturePath(file));
                // The entry's picture is moved to the new name so that it still points to an
                // existing file.
                if (entry.Picture == temp)
                    entry.Picture = file;
            }
        }

        public static void CancelTempPicture(Entry entry)
        {
            foreach (var temp in TempPhotos(entry))
                File.Delete(PicturePath(temp));
            // Clears a picture that pointed to a temp file deleted above.
            if (entry.Picture != null && entry.Picture.StartsWith(TempPrefix))
                entry.Picture = null;
        }

        public static void SavePhotoWithoutResize(string name, PhotoClass photoClass, byte[] jpeg)
        {
            // Writes the bytes directly under a lasting name, never a temp one. Milliseconds in
            // the name keep quick saves apart.
            File.WriteAllBytes(PicturePath(Prefix(photoClass, name) + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".jpg"), jpeg);
        }
    }
}
