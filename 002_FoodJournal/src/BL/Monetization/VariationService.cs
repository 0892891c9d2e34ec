/*
 * Derives the app's monetization and feedback levels for the current day since install from a
 * compact variations string stored in AppStats, writing a built-in default string there when none
 * is present. ApplyVariation reruns on app resume, on a server settings update and on a premium
 * change: it looks up each setting by day, applies the ads-only and premium overrides, and pushes
 * the lock settings into StaticSettings. It then re-initialises interstitial ads so they follow
 * the new levels.
 */
using System;
using FoodJournal.Messages;
using FoodJournal.BL.Server;
using FoodJournal.Framework.Logging;
using FoodJournal.BL.Store;
using System.Linq;
using FoodJournal.Framework.Models;

namespace FoodJournal.BL.Monetization
{
    public class VariationService : BLService
    {

        private static VariationService instance = null;

        public static VariationService Instance
        {
            get
            {
                return instance ?? (instance = new VariationService());
            }
        }

        /// <summary>
        /// Call once so that every later resume, settings update or premium change recomputes the
        /// levels.
        /// </summary>
        public void SubscribeMessages()
        {
            NavigationMessage.Subscribe(this, NavigationMessage.Message.AppResumed, (m) => ApplyVariation());
            MessageService.Subscribe<ServerSettingsService>(this, "ServerSettingsUpdated", (m) => ApplyVariation(), null);
            MessageService.Subscribe<StoreInfo, bool>(this, StoreInfo.PremiumChanged, (m, p) => ApplyVariation(), null);
        }


        public void ApplyVariation()
        {
            AppStats appStats = AppStats;
            int GetDaysSinceInstall = appStats.GetDaysSinceInstall;
            string variations = appStats.Variations;
            // Saving the default back to AppStats means later runs read the same string until
            // something else replaces it.
            if (string.IsNullOrEmpty(variations)){variations = "1,1,Default|LockedBottom=333101111511111111144111,3|Discount=0102210003000020000004000000222,0002200003|BannerLevel=00011111111111111,2|InterstitialLevel=00000011111111111111111111111111111111111111,020|LockResponse=111122111112221111111111,3|FeedbackRequest=002010300203000300000200100003000200030000020030000000200,100000030000003000000000030000200000010000020000000300000000000200000003000000000";appStats.Variations = variations;}  
            // LockedBottom falls back to its current stored value, so a missing or malformed entry
            // keeps the last level instead of resetting it.
            appStats.LockedBottom = GetValue(variations, "LockedBottom", GetDaysSinceInstall, appStats.LockedBottom);
            appStats.CurrentDiscount = GetValue(variations, "Discount", GetDaysSinceInstall, 0);
            appStats.CurrentBannerLevel = GetValue(variations, "BannerLevel", GetDaysSinceInstall, 0);
            appStats.CurrentInterstitialLevel = GetValue(variations, "InterstitialLevel", GetDaysSinceInstall, 0);
            appStats.CurrentLockResponse = GetValue(variations, "LockResponse", GetDaysSinceInstall, 5);
            appStats.CurrentFeedbackRequest = GetValue(variations, "FeedbackRequest", GetDaysSinceInstall, 0);
            // Applied after the per-day lookup so these fixed levels replace whatever the string
            // gave.
            if (UserSettings.AdsOnlyMode)
            {
                appStats.CurrentBannerLevel = 2;
                appStats.CurrentInterstitialLevel = 2;
                appStats.CurrentLockResponse = 3;
                //Dont suppress feedback, discounts ever
            }
            var YOF = UserSettings.AgeWhenGoalsSet;
            // The -2 applies only when PriceOptions contains "YOF" and the age is from 11 to 29;
            // the stored LockedBottom itself is left unchanged.
            appStats.LockedBottomDelta = appStats.PriceOptions !=null &&  appStats.PriceOptions.Contains("YOF") && YOF < 30 && YOF > 10 ? -2 : 0;
            // For example, LockedBottom 3 with delta -2 gives 1, but a MinLockedBottom of 2 raises
            // it to 2.
            int LockedBottom = Math.Max(appStats.MinLockedBottom, appStats.LockedBottom + appStats.LockedBottomDelta);
            // Checked after ads-only mode, so premium always wins and clears every ad and lock
            // level.
            if (appStats.IsPremium)
            {
                appStats.CurrentBannerLevel = 0;
                appStats.CurrentInterstitialLevel = 0;
                appStats.CurrentLockResponse = 0;
                LockedBottom = 0;
            }
            FoodJournal.Framework.Models.StaticSettings.LockSeed = appStats.LockSeed;
            // Integer division, so 10 unlocked items give 2 per meal.
            FoodJournal.Framework.Models.StaticSettings.UnlockedCommonPerMeal = appStats.Unlocked / 4;
            FoodJournal.Framework.Models.StaticSettings.SetLockedIDs(LockedBottom);
            FoodJournal.Framework.Models.StaticSettings.LockVideoMode = appStats.CurrentLockResponse == 2 || appStats.CurrentLockResponse == 3;

            
            // Runs last so the ad requests see the levels just set.
            UserInteraction.InterstitialAdsService.Instance.Init();

        }

        /// <summary>
        /// Debugging 
        /// </summary>
        /// <returns></returns>
        public string CurrentLevels()
        {
            AppStats appStats = AppStats;
            return "Day=" + appStats.GetDaysSinceInstall
                 + ",LockedBottom=" + appStats.LockedBottom
                 + ",Discount=" + appStats.CurrentDiscount
                 + ",BannerLevel=" + appStats.CurrentBannerLevel
                 + ",InterstitialLevel=" + appStats.CurrentInterstitialLevel
                 + ",LockResponse=" + appStats.CurrentLockResponse
                 + ",LockedBottom=" + appStats.LockedBottom
                 + ",FeedbackRequest=" + appStats.CurrentFeedbackRequest;
        }

        /// <summary>
        /// Each '|'-separated entry is "Name=digits" or "Name=prefix,cycle"; index days in the
        /// prefix read that digit, and later days cycle through the part after the comma.
        /// </summary>
        static private int GetValue(string variations, string setting, int index, int defaultvalue)
        {
            string found = null;
            try
            {
                if (string.IsNullOrEmpty(variations)) return defaultvalue;
                // Prefix match: the first entry whose text starts with the setting name is used,
                // and entries that start with no setting name are skipped.
                found = variations.Split('|').Where(s => s.StartsWith(setting)).FirstOrDefault();
                if (found == null) return defaultvalue;
                found = found.Split('=')[1];
                if (found.Contains(","))
                {
                    // Trace with "X=012,34": index 1 returns 1; index 4 gives dayperiod 3, tail
                    // "34", (4-3)%2=1, returns 4.
                    int dayperiod = found.IndexOf(",");
                    if (index < dayperiod) return int.Parse(found.Substring(index, 1));
                    found = found.Substring(dayperiod + 1);
                    index = (index - dayperiod) % found.Length;
                    return int.Parse(found.Substring(index,1));
                }
                // Without a comma, days past the end of the digits fall through to the default.
                if (index < found.Length) return int.Parse(found.Substring(index, 1));
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, setting + index.ToString(), found);
            }
            return defaultvalue;
        }
    }
}
