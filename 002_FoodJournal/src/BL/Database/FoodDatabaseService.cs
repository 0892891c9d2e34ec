using FoodJournal.Database.V3;
using FoodJournal.BL.Server;
using System;
using System.Threading.Tasks;
using System.IO;
using FoodJournal.Framework.Interfaces;

namespace FoodJournal.BL.Database
{
    /// <summary>
    /// FoodDatabaseService deals with the management of the food database which is downloaded from
    /// the server and used for offline lookups
    /// </summary>
    public class FoodDatabaseService : BLService
    {
        public const string FoodDBFolder = "Foods";

        /// <summary>
        /// Set on entry and cleared in the finally block, so a second call made while a download is
        /// still running gets false at once instead of starting another download.
        /// </summary>
        private static bool InHere;

        /// <summary>
        /// Download (or update as necessary) a local copy of the food database (from the back-end server).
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
            // Logged on every call that gets past the guard, even when a valid copy is already
            // present and nothing is downloaded.
            Session.RecordMilestoneEvent("FoodDbService.DownloadDb", "", "");
            Session.AssertNotOnUIThread("DownloadDatabase");

            try
            {
                var appStats = AppStats;

                // Get the current version, don't want to end up with
                // a discrepancy (if user switches from En to De inbetween
                appStats.DBCulture = FoodDatabase.GetDBCulture();

                // See what is already there, and if valid (if so we are good)
                var FullDBNeeded = appStats.IsPremium;
                // The premium flag decides which file is checked and fetched, so a premium user
                // needs the full database while others get the smaller one.
                if (FoodDatabase.Load(FullDBNeeded).IsValid)
                {
                    return true;
                }
                else
                {
                    // Not valid - return to "unknown"
                     appStats.InstalledDBVersion = -1;
                }

                // Not valid... So override and update from scratch
                var path = Framework.IOCContainer.Resolve<FoodJournal.Framework.Interfaces.ISystemPath>().GetFoodDBFolder();
                // The file name is built from the premium flag and the culture captured above, so
                // a language switch during the download cannot pair one culture's name with
                // another's file.
                var dbfile = FoodDatabase.GetDBFilename(FullDBNeeded, appStats.DBCulture);
                var filename = Path.Combine(path, dbfile + ".mdb");

                // The invalid copy is removed before downloading, so a failed download leaves no
                // file behind rather than the broken one.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                    Session.RecordMilestoneEvent("FoodDbService.DownloadDb Delete", $"FullNeeded {FullDBNeeded}", "");
                }

                // Download to there
                const string DBServer = "https://food-db.example";
                var ok = await ServerCall.DownloadFile($"{DBServer}/db/v3/{dbfile}.mdb", filename, true);
                if (!ok)
                {
                    // The failure count is saved before the status report is awaited, so the count
                    // persists even if that call throws.
                    appStats.FailedDBRequests++;
                    Storage.SaveAppStats();
                    var status = await ServerCall.GetConnectionStatusReport();
                    Session.RecordMilestoneEvent("FoodDbService.DownloadDb Fail",
                        $"FullNeeded {FullDBNeeded}, Status {status}, Tries {appStats.FailedDBRequests}", "");
                    return false;
                }

                // Check the db we downloaded actually works
                if (FoodDatabase.Load(FullDBNeeded).IsValid)
                {
                    // The milestone records the failure count before it is reset to 0 just below.
                    Session.RecordMilestoneEvent("FoodDbService.DownloadDb Success",
                        $"FullNeeded {FullDBNeeded}, Fails {appStats.FailedDBRequests}", "");
                    appStats.FailedDBRequests = 0;
                    // 3 matches the v3 path in the download URL; -1, set above, means the
                    // installed version is unknown.
                    appStats.InstalledDBVersion = 3;
                    Storage.SaveAppStats();
                }
                else
                {
                    appStats.FailedDBRequests++;
                    Storage.SaveAppStats();
                    var status = await ServerCall.GetConnectionStatusReport();
                    Session.RecordMilestoneEvent("FoodDbService.DownloadDb Invalid",
                        $"FullNeeded {FullDBNeeded}, Status {status}, Tries {appStats.FailedDBRequests}", "");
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
