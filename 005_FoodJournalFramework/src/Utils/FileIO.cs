/*
 * Deletes a file and then leaves a zero-byte file at the same path, logging rather than throwing
 * any I/O error.
 */
using FoodJournal.Framework.Logging;
using System;
using System.IO;

namespace FoodJournal.Framework.Utils
{
    public static class FileIO
    {
        public static void SyncSafeDelete(this FileInfo file)
        {
            SyncSafeDelete(file.FullName);
        }

        public static void SyncSafeDelete(string filename)
        {
            try
            {
                // A missing file is left absent; only an existing file is replaced by an empty
                // one.
                if (!File.Exists(filename)) return;
                File.Delete(filename);
                File.WriteAllBytes(filename, new byte[0]);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "SyncSafeDelete");
            }
        }
    }
}
