/*
 * Fetches this install's settings from the server on a background task, copies them into AppStats
 * and StaticSettings, saves AppStats, and then announces the update on the UI thread. If the
 * request fails, the reply does not parse, or the reply has no ID, the stored settings stay as
 * they were.
 */
using System;
using System.Threading.Tasks;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Models;
using Newtonsoft.Json;

namespace FoodJournal.BL.Server
{
    /// <summary>
    /// Fetches the server's settings for this install (experiment, prices, variations, locks) into AppStats.
    /// </summary>
    public class ServerSettingsService : BLService
    {
        public const string ServerSettingsUpdated = "ServerSettingsUpdated";

        /// <summary>
        /// Fire and forget; sends ServerSettingsUpdated once the new settings are saved.
        /// </summary>
        public static void GetLatestServerSettings()
        {
            // Runs off the calling thread, so the caller returns before the request ends.
            Task.Run(async () =>
            {
                try
                {
                    var appStats = AppStats;
                    var platform = IOCContainer.Resolve<IPlatform>();
                    string url = $"https://api.foodsync.example/api/settings/{appStats.AppInstanceID}?ClientSecret={appStats.ClientSecret}&Platform={platform.PlatformName}&Version={platform.AppVersion}";
                    var ret = await ServerCall.MakeGetRequest(url);
                    var settings = ret == null ? null : JsonConvert.DeserializeObject<ServerSettings>(ret);
                    // A null reply or a reply without an ID leaves every setting unchanged, and no
                    // message is sent.
                    if (settings?.ID == null) return;

                    appStats.ServerSettingsID = settings.ID;
                    appStats.Experiment = settings.Nr;
                    appStats.PriceSkus = settings.PriceSkus;
                    appStats.PriceOptions = settings.PriceOptions;
                    appStats.PriceStrategy = settings.PriceStrategy;
                    appStats.Variations = settings.Variations;
                    appStats.Unlocked = settings.Unlocked;
                    appStats.MinLockedBottom = settings.LockedBottom;
                    appStats.AvailableDBVersion = settings.DBVersion;
                    // LockedTop is stored in StaticSettings, not in AppStats.
                    StaticSettings.LockedTop = settings.LockedTop;
                    // Saving comes before the message, so listeners read settings that are already
                    // saved.
                    Storage.SaveAppStats();
                    MessageService.SendOnUIThread(new ServerSettingsService(), ServerSettingsUpdated, true);
                }
                catch (Exception ex)
                {
                    // Any failure, including a JSON error, is only logged.
                    Logger.Warning(ex, "GetLatestServerSettings");
                }
            });
        }
    }
}
