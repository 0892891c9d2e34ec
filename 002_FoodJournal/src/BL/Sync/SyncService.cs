/*
 * Synchronizes the app's data folder and pictures folder with the server. SyncTask expands legacy
 * container files and lists the eligible files with their write times, raising each to any later
 * saved server time. It posts that list and gets back a delta naming which files are newer on each
 * side. It then applies sign-in, sign-out and premium changes, uploads newer main-folder files,
 * downloads newer server files, uploads small pictures and records the sync time. A static working
 * flag turns away a second call while one runs, and a Wait reply ends the run early without
 * marking success.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FoodJournal.Framework;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Logging;
using FoodJournal.BL.Server;
using FoodJournal.BL.Store;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FoodJournal.Messages;
using Newtonsoft.Json;

namespace FoodJournal.BL.Sync
{
    /// <summary>
    /// Client side of data synchronization with server
    /// </summary>
    public class SyncService : BLService
    {
        /// <summary>
        /// Upper bound in bytes on a picture's recorded Size for upload. For example, a 300000-byte
        /// picture fails the check and is skipped without error.
        /// </summary>
        const int MaxSimpleSyncFileSize = 250000;
        /// <summary>
        /// Set on entry to SyncTask and cleared in its finally block. While it is set, later
        /// SyncTask calls return false at once.
        /// </summary>
        static bool working;
        /// <summary>
        /// Milliseconds waited before a slow sync starts its work.
        /// </summary>
        const int StartDelay = 250;
        /// <summary>
        /// Milliseconds yielded before each container expansion and, in slow mode, before each file
        /// transfer.
        /// </summary>
        const int TaskDelay = 50;


        /// <summary>
        /// Async call Sync from UI thread 
        /// </summary>
        /// <param name="slow">If true, it's run in the background</param>
        public static void Sync(bool slow)
        {
            // The task is started and not awaited, so the caller gets neither the result nor any
            // exception. SyncTask catches its own exceptions inside its try.
            Task.Run<bool>(() => SyncTask(slow));
        }


        /// <summary>
        /// Is this filename a lagacy system file container?
        /// </summary>
        static bool IsContainer(string filename)
        {
            // Legacy containers are named data<name>.dat. SyncTask strips the four characters at
            // each end to get the name it reads.
            return filename.StartsWith("data") && filename.EndsWith(".dat");
        }

        /// <summary>
        /// Does this path resolve to a location inside the given folder?
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            // The base is normalized to a full path ending in exactly one separator. So
            // /a/database/x does not count as inside /a/data, and /a/data/../x resolves to /a/x
            // and fails. An empty folder means the current directory.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
        }

        /// <summary>
        /// Is this filename eligible to be synced?
        /// </summary>
        static bool IsEligibleFileName(string filename, bool fordelete)
        {
            // Checks run in order and the first match decides. Names matched by no rule are
            // eligible for both syncing and deletion.
            if (filename.Contains(".nomedia")) return false;
            if (filename.Contains("INSTALLATION")) return false; //  UWP only
            if (filename.Contains("MainActivity")) return false; // Xamarin logging files
            if (filename.Contains("rList")) return false; // Xamarin logging files
            if (filename.Contains("Microsoft.AppCenter.Storage")) return false; // AppCenter caches and does something 
            if (filename.Contains("hw_cached_resid.list")) return false; // HMS kit
            // Temporary picker files and profile photos are only ever deleted, never synced.
            if (filename.Contains("tempfile")) return fordelete; // Due to the way photo picker works
            if (filename.Contains(PhotoClass.Profile.ToString())) return fordelete; // selfie that's no longer here
            // User settings are synced but kept on sign-out, so UserSettings.json gives true for
            // sync and false for delete. AppStats files are likewise synced but never deleted.
            if (filename.StartsWith("UserSettings")) return !fordelete;
            if (filename.StartsWith("AppStats") && fordelete) return false;
            return true;
        }

        /// <summary>
        /// Delete all user files after signout, so new users do not see an inconsistent view of the world
        /// Does not work on UWP since the folders cannot be enumerated
        /// </summary>
        /// <returns>true for success</returns>
        public static bool DeleteAllFilesAfterSignOut()
        {
            Session.RecordTrace("Sync.DeleteAllFilesAfterSignOut", null, true);
            try
            {
                // Both successful and failed paths are collected, but only the error count reaches
                // the trace.
                StringBuilder success = new StringBuilder();
                StringBuilder failure = new StringBuilder();
                int errors = 0;
                string datafolder = IOCContainer.Resolve<ISystemPath>().GetDataFolder();
                DirectoryInfo info = new DirectoryInfo(datafolder);
                foreach (FileInfo file in info.GetFiles())
                {
                    // Data-folder files must pass the delete eligibility filter, whereas every
                    // file in the pictures folder is deleted.
                    if (!IsEligibleFileName(file.Name, true)) continue;
                    if (!file.Exists) continue;

                    // A file that fails to delete is counted and skipped, so the rest of the
                    // folder is still cleared.
                    try
                    {
                        file.Delete();
                        success.AppendLine(file.FullName);
                    }
                    catch (Exception ex)
                    {
                        errors++;
                        failure.AppendLine($"{ex.Message}:{file.FullName}");
                    }
                }

                string pictureFolder = IOCContainer.Resolve<ISystemPath>().GetPictureFolder();
                info = new DirectoryInfo(pictureFolder);
                foreach (FileInfo file in info.GetFiles())
                {
                    try
                    {
                        file.Delete();
                        success.AppendLine(file.FullName);
                    }
                    catch (Exception ex)
                    {
                        errors++;
                        failure.AppendLine($"{ex.Message}:{file.FullName}");
                    }
                }

                success.Append(failure);
                Session.RecordTrace("Sync.DeleteAllFilesAfterSignOut D", $"{errors} errors");
                // True only means both folders were listed; per-file failures do not change it. A
                // failure to resolve or list a folder lands in the catch and returns false.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "DeleteAllFilesAfterSignOut");
                return false;
            }
        }

        /// <summary>
        /// Every successful end of SyncTask returns through here, so this true becomes SyncTask's
        /// result.
        /// </summary>
        private static bool MarkSyncSuccess()
        {
            Session.RecordTrace("Sync.MarkSyncSuccess", null, true);

            // LastSync is stored in local time and persisted immediately.
            AppStats.LastSync = DateTime.Now;
            Storage.SaveAppStats();
            Session.RecordTrace("Sync.MarkSyncSuccess D");
            return true;
        }


        /// <summary>
        /// The meat and potatoes of the synchronization work
        /// </summary>
        /// <param name="slow">if true, running in the background</param>
        public static async Task<bool> SyncTask(bool slow)
        {
            // These returns sit outside the try, so they leave a running sync's working flag
            // untouched.
            if (IsMockMode) return false;
            if (working) return false;
            working = true;
            Session.RecordTrace("Sync.SyncTask", $"Slow {slow}", true);
            Session.AssertNotOnUIThread("SyncTask");
            // Holds the raw server reply only while it is being deserialized, so the catch block
            // can log a reply that failed to parse.
            string exceptiondata = null;

            try
            {
                if (slow)
                    await Task.Delay(StartDelay); // let other tasks run

                var datafolder = IOCContainer.Resolve<ISystemPath>().GetDataFolder();
                var localdb = IOCContainer.Resolve<ILocalDb>();
                var datarepo = IOCContainer.Resolve<IDataRepository>();
                var storage = Storage;
                SyncStatus status = new SyncStatus();

                // combine legacy file containers back into files
                Session.RecordTrace("Sync.SyncTask", "Expanding legacy containers");
                // The folder is listed again after these reads, so the file list below reflects
                // whatever they wrote.
                foreach (var file in new DirectoryInfo(datafolder).GetFiles())
                {
                    if (IsContainer(file.Name))
                    {
                        await Task.Delay(TaskDelay); // let other tasks run
                        // For example, dataFoods.dat has length 13, so Substring(4, 5) gives
                        // Foods.
                        var cname = file.Name.Substring(4, file.Name.Length - 8);
                        localdb.Read(cname);
                    }
                }

                // Populate list of all files to send to server with their changed dates
                Session.RecordTrace("Sync.SyncTask", "Populating list of files");
                // Each eligible file is recorded with its name, local and UTC write time and
                // length. Main-folder entries keep a null Folder.
                foreach (FileInfo file in new DirectoryInfo(datafolder).GetFiles())
                {
                    if (IsEligibleFileName(file.Name, false) && file.Exists)
                    {
                        status.Files.Add(new SyncFileStatus
                        {
                            Filename = file.Name,
                            Changed = file.LastWriteTime,
                            ChangedUTC = file.LastWriteTime.ToUniversalTime(),
                            Size = file.Length
                        });
                    }
                }

                // same for pictures, but in their own folder
                string picturesFolder = IOCContainer.Resolve<ISystemPath>().GetPictureFolder();
                // Picture entries are tagged Pictures. The tag routes them to the second upload
                // pass and, on download, to the pictures folder.
                foreach (FileInfo file in new DirectoryInfo(picturesFolder).GetFiles())
                {
                    if (IsEligibleFileName(file.Name, false) && file.Exists)
                    {
                        status.Files.Add(new SyncFileStatus
                        {
                            Folder = "Pictures",
                            Filename = file.Name,
                            Changed = file.LastWriteTime,
                            ChangedUTC = file.LastWriteTime.ToUniversalTime(),
                            Size = file.Length
                        });
                    }
                }

                // grab the UTC file date saved away when the file was last uploaded
                Session.RecordTrace("Sync.SyncTask", $"Setting times on {status.Files.Count} files");
                foreach (var f in status.Files)
                {
                    // When the server time saved at the last transfer is later than the local
                    // write time, the server time is reported instead. For example, a local 10:00
                    // write with a saved 10:05 server time is sent as 10:05.
                    var savedServerUTC = datarepo.GetServerFileChangedUTC(f.Folder, f.Filename);
                    if (savedServerUTC.HasValue && savedServerUTC.Value > f.ChangedUTC)
                    {
                        f.Changed = savedServerUTC.Value.ToLocalTime(); // override the changed date with the last saved known server date
                        f.ChangedUTC = savedServerUTC.Value;
                    }
                }

                // SEND request to server
                var platform = IOCContainer.Resolve<IPlatform>();
                var locale = IOCContainer.Resolve<ILocalize>().GetCurrentCultureInfo().Name;
                var appStats = BLService.AppStats;
                var userSettings = BLService.UserSettings;
                // The request names the instance by AppInstanceID and ClientSecret. It also
                // carries the user, platform, app, version, locale and the current client time
                // converted by ToServerTime.
                string url = $"https://api.foodsync.example/api/filesync/{appStats.AppInstanceID}?ClientSecret={appStats.ClientSecret}&ClientTime={DateTimeExtensions.ToServerTime(DateTime.Now)}&UserID={userSettings.UserID}&Platform={platform.PlatformName}&AppName={platform.AppName}&Version={platform.AppVersion}&Locale={locale}";
                Session.RecordTrace("Sync.SyncTask", "Uploading differences file");
                // The whole file list is posted as JSON, and the reply is parsed as a SyncDelta.
                string body = JsonConvert.SerializeObject(status);
                var ret = await ServerCall.MakePostRequest(url, body, false, true);

                // A web server config error was returning unformatted HTML of the login screen, rather than a 499. Algo written to recover
                if (ret != null && (ret.StartsWith("<") || ret.Contains("<html") || ret.Contains("<HTML") || ret.Contains("<!DOCTYPE"))) ret = null;

                if (ret == null)
                {
                    Session.RecordTrace("Sync.SyncTask Fail");
                    return false; // not authorized to do that 499
                }
                exceptiondata = ret;
                SyncDelta delta = JsonConvert.DeserializeObject<SyncDelta>(ret);
                exceptiondata = null;
                // A missing delta or a Wait action ends the run with false, and LastSync is not
                // updated.
                if (delta == null || delta.Action == "Wait")
                {
                    if (delta == null)
                        Session.RecordTrace("Sync.SyncTask Fail");
                    else Session.RecordTrace("Sync.SyncTask Fail", delta.Action);
                    return false;
                }

                // A change in the signed-in email is saved first. An empty email means sign-out:
                // local files and settings are cleared and the run ends as a success without
                // exchanging any files.
                if (appStats.LoggedInEmail != delta.LoggedInEmail)
                {
                    appStats.LoggedInEmail = delta.LoggedInEmail;
                    Storage.SaveAppStats();
                    if (string.IsNullOrEmpty(delta.LoggedInEmail))
                    {
                        // Files still newer on the client are about to be deleted, so their count
                        // and the first name are recorded.
                        if (delta.NewerOnClient.Count > 0)
                        {
                            Session.RecordMilestoneEvent("Sign out consistency problem", delta.NewerOnClient.Count.ToString(), delta.NewerOnClient[0].Filename);
                        }
                        // A slow background sync reports the sign-out as forced, and a foreground
                        // one as voluntary.
                        Session.RecordMilestoneEvent("Signed Out", slow ? "Forced" : "Voluntary");

                        DeleteAllFilesAfterSignOut();

                        Storage.ResetAfterLogOut();

                        UserSettings.OnboardingGoal = OnboardingGoal.None;
                        Storage.SaveUserSettings();
                        DataMessage.SendLoggedInUserChanged();

                        Session.RecordTrace("Sync.SyncTask D", "Unregistered");
                        return MarkSyncSuccess();
                    }
                    else
                    {
                        Session.RecordMilestoneEvent("Signed In", delta.LoggedInEmail);
                        DataMessage.SendLoggedInUserChanged();
                    }
                }
                // The server's premium status overwrites the local flag on every delta that gets
                // this far.
                appStats.IsUserPremium = delta.IsPremium;
                if (delta.Expires.HasValue)
                {
                    // A server expiry is adopted when none is stored, when the stored one lapsed
                    // more than two days ago, or when they differ. Adopting it also marks the
                    // store purchase as unpaid, keeping the last product and order ID.
                    if (!appStats.SubscriptionExpiresUTC.HasValue || (appStats.SubscriptionExpiresUTC.Value < DateTime.UtcNow.AddDays(-2)) || (appStats.SubscriptionExpiresUTC.Value != delta.Expires.Value))
                    {
                        // new expiration date needed - could be exclusive with an active premium record from IAP
                        appStats.SubscriptionExpiresUTC = delta.Expires;
                        appStats.SetPaid(false, appStats.LastProduct, -1, appStats.LastOrderID);
                        Storage.SaveAppStats();
                        Session.RecordMilestoneEvent("PremiumCancelled", appStats.SubscriptionExpiresUTC.HasValue.ToString());
                    }
                }
                else if (appStats.SubscriptionExpiresUTC.HasValue)
                {
                    Session.RecordMilestoneEvent("PremiumRestored", "none", appStats.SubscriptionExpiresUTC.Value.ToString());

                    appStats.SubscriptionExpiresUTC = delta.Expires;
                    Storage.SaveAppStats();
                }

                // This holds the new premium state: paid through the store or premium on the
                // server. Only a real change is saved and broadcast on the UI thread.
                bool premiumchanged = (appStats.IsPaid || appStats.IsUserPremium);
                if (premiumchanged != appStats.IsPremium)
                {
                    appStats.IsPremium = premiumchanged;
                    Storage.SaveAppStats();
                    MessageService.SendOnUIThread<StoreInfo, bool>(StoreInfo.Instance, StoreInfo.PremiumChanged, true, premiumchanged); // this works for UWP
                }

                // When neither side has newer files, the run ends as a success here.
                if (delta.NewerOnClient.Count == 0 && delta.NewerOnServer.Count == 0)
                {
                    Session.RecordTrace("Sync.SyncTask D", "No difference");
                    return MarkSyncSuccess(); // No newer files		
                }

                // SEND FILES (and erase files on server which are not present)						
                Session.RecordTrace("Sync.SyncTask", $"Uploading {delta.NewerOnClient.Count} newer files");
                // Main-folder uploads run first, downloads second and folder uploads last.
                foreach (SyncFileStatus clientfile in delta.NewerOnClient.Where(f => string.IsNullOrEmpty(f.Folder)))
                {
                    if (IsContainer(clientfile.Filename)) continue; // skip legacy files which have been expanded
                    try
                    {
                        if (slow)
                            await Task.Delay(TaskDelay); // let other tasks run

                        // A name that would resolve outside the data folder is skipped without
                        // contacting the server.
                        if (!IsInsideFolder(datafolder, Path.Combine(datafolder, clientfile.Filename))) continue;

                        // Content comes from the local database, not a raw file read. Null content
                        // means nothing is sent for that file.
                        string content = localdb.Read(null, null, clientfile.Filename);
                        if (content != null)
                        {
                            // The text is sent as a JSON string, and the reply is decoded as one
                            // too. A Wait reply stops the whole sync with false.
                            string wrapper = JsonConvert.SerializeObject(content);
                            url = $"https://api.foodsync.example/api/filesync/{appStats.AppInstanceID}?ClientSecret={appStats.ClientSecret}&Folder={clientfile.Folder}&Filename={clientfile.Filename}&ClientFileTime={DateTimeExtensions.ToServerTime(clientfile.Changed)}&ClientFileTimeUTC={DateTimeExtensions.ToServerTime(clientfile.ChangedUTC)}&ClientTime={DateTimeExtensions.ToServerTime(DateTime.Now)}&Locale={locale}";
                            string result = await ServerCall.MakePutRequest(url, wrapper);
                            if (result != null)
                            {
                                result = JsonConvert.DeserializeObject<string>(result);
                                if (result == "Wait") return false;
                            }
                        }
                    }
                    catch (EndOfStreamException ex)
                    {
                        // End-of-stream failures on files whose names start with Stats are dropped
                        // silently. Other failures are logged, and the loop moves on.
                        if (!clientfile.Filename.StartsWith("Stats"))
                        {
                            Logger.Warning(ex, "Filename", clientfile.Filename, "SyncTask");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning(ex, "Filename", clientfile.Filename, "SyncTask");
                    }
                }

                // get server files:
                Session.RecordTrace("Sync.SyncTask", $"Dowloading {delta.NewerOnServer.Count} newer files");
                // Sorting puts main-folder files (key 1) ahead of folder files (key 2), so data
                // arrives before pictures.
                foreach (SyncFileStatus serverfile in delta.NewerOnServer.OrderBy(f => string.IsNullOrEmpty(f.Folder) ? 1 : 2))
                {
                    try
                    {
                        if (slow)
                            await Task.Delay(TaskDelay); // let other tasks run

                        string wpath = null;
                        // Only a null folder maps to the data folder and only Pictures to the
                        // pictures folder. Any other folder leaves wpath null, and the file is
                        // skipped.
                        if (serverfile.Folder == null) //main folder
                        {
                            wpath = Path.Combine(datafolder, serverfile.Filename);
                        }
                        if (serverfile.Folder == "Pictures")
                        {
                            wpath = Path.Combine(picturesFolder, serverfile.Filename);
                        }
                        // A target path that escapes its folder is dropped as well.
                        if (wpath != null && !IsInsideFolder(serverfile.Folder == null ? datafolder : picturesFolder, wpath))
                        {
                            wpath = null;
                        }
                        // This fixed early time is sent when no local copy exists. Otherwise the
                        // local file's write time is sent as NewerThanClientTime.
                        DateTime lastchange = new DateTime(2010, 1, 1);
                        if (!string.IsNullOrEmpty(wpath) && File.Exists(wpath))
                        {
                            lastchange = (File.GetLastWriteTime(wpath));
                            if (serverfile.Folder == "Pictures" && serverfile.Filename.Contains("-"))
                            {
                                wpath = null; // This is a picture thumbnail, will be gone by the time this executes
                            }
                        }
                        if (!string.IsNullOrEmpty(wpath))
                        {
                            url = $"https://api.foodsync.example/api/filesync/{appStats.AppInstanceID}?ClientSecret={appStats.ClientSecret}&Folder={serverfile.Folder}&Filename={serverfile.Filename}&NewerThanClientTime={DateTimeExtensions.ToServerTime(lastchange)}&ClientTime={DateTimeExtensions.ToServerTime(DateTime.Now)}";
                            string result = await ServerCall.MakeGetRequest(url);
                            if (result != null)
                            {
                                result = JsonConvert.DeserializeObject<string>(result);
                                if (result == "Wait") return false;
                            }

                            if (result != null)
                            {
                                // Main-folder text goes to storage with the server's UTC change
                                // time. Pictures arrive base64 encoded and are decoded and written
                                // directly; their server time goes to the data repository, where
                                // the listing step reads it back on the next sync.
                                if (string.IsNullOrEmpty(serverfile.Folder)) // main collection of files 
                                {
                                    storage.UpdateFile(serverfile.Folder, serverfile.Filename, result, serverfile.ChangedUTC);
                                }
                                if (serverfile.Folder == "Pictures")
                                {
                                    byte[] fileBytes = Convert.FromBase64String(result);
                                    if (fileBytes != null && fileBytes.Length > 0)
                                    {
                                        File.WriteAllBytes(Path.Combine(picturesFolder, serverfile.Filename), fileBytes);
                                        datarepo.SetServerFileChangedUTC(serverfile.Folder, serverfile.Filename, serverfile.ChangedUTC);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed download is logged, and the loop continues with the next file.
                        Logger.Warning(ex, "ServerFilename", serverfile.Filename, "SyncTask");
                    }
                }

                //SEND PICTURES (and erase files on server which are not here)
                Session.RecordTrace("Sync.SyncTask", $"Uploading {delta.NewerOnClient.Count} newer files 2");
                foreach (SyncFileStatus clientfile in delta.NewerOnClient.Where(f => !string.IsNullOrEmpty(f.Folder)))
                {
                    if (IsContainer(clientfile.Filename)) continue; // skip legacy files which have been expanded
                    try
                    {
                        if (slow)
                            await Task.Delay(TaskDelay); // let other tasks run

                        string encodedBase64 = null;
                        // A picture is uploaded only when its recorded size is below
                        // MaxSimpleSyncFileSize, its path stays inside the pictures folder and the
                        // file still exists. Any other folder file is skipped silently.
                        if (clientfile.Folder == "Pictures" && clientfile.Size < MaxSimpleSyncFileSize && IsInsideFolder(picturesFolder, Path.Combine(picturesFolder, clientfile.Filename)) && File.Exists(Path.Combine(picturesFolder, clientfile.Filename)))
                        {
                            byte[] fileBytes = File.ReadAllBytes(Path.Combine(picturesFolder, clientfile.Filename));
                            if (fileBytes != null && fileBytes.Length > 0)
                            {
                                // The bytes are base64 encoded and then wrapped as a JSON string,
                                // matching how pictures are decoded on download.
                                encodedBase64 = Convert.ToBase64String(fileBytes);
                            }
                        }
                        if (encodedBase64 != null)
                        {
                            string wrapper = JsonConvert.SerializeObject(encodedBase64);
                            url = $"https://api.foodsync.example/api/filesync/{appStats.AppInstanceID}?ClientSecret={appStats.ClientSecret}&Folder={clientfile.Folder}&Filename={clientfile.Filename}&ClientFileTime={DateTimeExtensions.ToServerTime(clientfile.Changed)}&ClientFileTimeUTC={DateTimeExtensions.ToServerTime(clientfile.ChangedUTC)}&ClientTime={DateTimeExtensions.ToServerTime(DateTime.Now)}&Locale={locale}";
                            string result = await ServerCall.MakePutRequest(url, wrapper);
                            if (result != null)
                            {
                                result = JsonConvert.DeserializeObject<string>(result);
                                if (result == "Wait") return false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning(ex, "Filename", clientfile.Filename, "SyncTask");
                    }
                }
                // A final request carrying only the instance credentials follows the transfers,
                // and its reply is not examined.
                url = $"https://api.foodsync.example/api/filesync/{appStats.AppInstanceID}?ClientSecret={appStats.ClientSecret}";
                await ServerCall.MakeGetRequest(url);
                Session.RecordTrace("Sync.SyncTask D");

                return MarkSyncSuccess();
            }
            catch (Exception ex)
            {
                // Any unhandled failure is logged, with the raw reply when decoding the delta
                // failed, and the run returns false.
                Logger.Warning(ex, "exceptiondata", exceptiondata, "SyncTask");
                return false;
            }
            finally
            {
                // Clearing the flag here lets the next call run, however this run ended inside the
                // try.
                working = false;
            }
        }
    }
}
