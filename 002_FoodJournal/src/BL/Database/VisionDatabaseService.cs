using FoodJournal.Database.V3;
using FoodJournal.BL.Server;
using System;
using System.Threading.Tasks;
using System.IO;
using FoodJournal.BL.Pictures;
using FoodJournal.Database.Vision;
using FoodJournal.Framework.Interfaces;

namespace FoodJournal.BL.Database
{
    /// <summary>
    /// Keeps a local copy of the vision database on the device, downloading it again when it is
    /// missing or fails to load. The FailedVisionRequests count it keeps is what Supported checks.
    /// </summary>
    public class VisionDatabaseService : BLService
    {
        public const string FoodDBFolder = "Foods";
        private static bool InHere;

        /// <summary>
        /// Is Vision technology supported on this system
        /// </summary>
        public static bool Supported =>
            VisionDatabase.Supported &&              // The device supports it
            PictureService.CanTakePicture &&         // The use can snap a picture
            AppStats.FailedVisionRequests < 5;       // There hasn't been 5 recent failues

        /// <summary>
        /// Check to see if the database has been downloaded
        /// </summary>
        public static bool IsDownloaded => VisionDatabase.Load();

        /// <summary>
        /// Download (or update as necessary) a local copy of the vision database (from the back-end server).
        /// </summary>
        /// <remarks>
        /// Must not be called from the UI thread.</remarks>
        /// <returns>True if successful</returns>
        public static async Task<bool> DownloadDatabase()
        {
            // One caller only, other return immediate as will have current data normally
            if (InHere)
            {
                return false;
            }
            InHere = true;
            Session.RecordMilestoneEvent("VisionDatabaseService.DownloadDb", "", "");
            Session.AssertNotOnUIThread("DownloadDatabase");

            try
            {
                var appStats = AppStats;

                // Both the folder and the base name come from VisionDatabase, and the ".vdb"
                // extension is added here.
                var vdb = VisionDatabase.GetDBFilename();
                var filename = Path.Combine(vdb.dbFolder, vdb.dbFile + ".vdb");

                // See what is already there, and if valid (if so we are good)
                if (VisionDatabase.Load())
                {
                    return true;
                }
                else
                {
                    // Not valid - return to "unknown"
                    appStats.InstalledVisionVersion = -1;
                }

                // The copy that would not load is deleted first, so a failed download leaves no
                // file behind.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                    Session.RecordMilestoneEvent("VisionDatabaseService.LoadDb Delete", "", "");
                }

                // Download the file there
                const string remoteServer = "https://food-db.example";
                var ok = await ServerCall.DownloadFile($"{remoteServer}/db/vision/{vdb.dbFile}.vdb", filename, true);
                if (!ok)
                {
                    // Each failure raises FailedVisionRequests by 1. Five failures in a row, with
                    // no success between them, bring the count to 5, and Supported is then false.
                    appStats.FailedVisionRequests++;
                    Storage.SaveAppStats();
                    var status = await ServerCall.GetConnectionStatusReport();
                    Session.RecordMilestoneEvent("VisionDatabaseService.DownloadDb Fail",
                         $"Status {status}, Tries {appStats.FailedVisionRequests}", "");
                    return false;
                }

                // Check the db we downloaded actually works
                if (VisionDatabase.Load())
                {
                    Session.RecordMilestoneEvent("VisionDatabaseService.DownloadDb Success",
                        $"Fails {appStats.FailedVisionRequests}", "");
                    // Only a copy that loads after download resets the count, which makes
                    // Supported true again if the other conditions hold.
                    appStats.FailedVisionRequests = 0;
                    appStats.InstalledVisionVersion = 3;
                    Storage.SaveAppStats();
                }
                else
                {
                    // A file that downloads but will not load counts as a failure in the same way
                    // as a failed download, and the method returns false.
                    appStats.FailedVisionRequests++;
                    Storage.SaveAppStats();
                    var status = await ServerCall.GetConnectionStatusReport();
                    Session.RecordMilestoneEvent("VisionDatabaseService.DownloadDb Invalid",
                        $"Status {status}, Tries {appStats.FailedVisionRequests}", "");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Framework.Logging.Logger.Warning(ex, "DownloadDatabase");
                return false;
            }
            finally
            {
                InHere = false;
            }
        }
    }
}
