/*
 * Describes one synced file by folder, name, change times and size. Its extension methods compare
 * files by folder and name only.
 */
using System;

namespace FoodJournal.Framework.Models
{
    public static class SyncFileExtension
    {
        public static bool FilenameEquals(this SyncFileStatus one, SyncFileStatus two)
        {
            // Ignores the times and size; both parts use case-sensitive ordinal string equality.
            return (one.Folder == two.Folder && one.Filename == two.Filename);
        }
        public static bool FilenameEquals(this SyncFileStatus one, string Folder, string Filename)
        {
            return (one.Folder == Folder && one.Filename == Filename);
        }
    }

    public class SyncFileStatus
    {
        public string Folder { get; set; }
        public string Filename { get; set; }
        public DateTime Changed { get; set; }
        public DateTime ChangedUTC { get; set; }
        public long Size { get; set; }
        public override string ToString()
        {
            // Shows only the file name and the UTC change time.
            return $"{this.Filename} {this.ChangedUTC}";
        }
    }
}
