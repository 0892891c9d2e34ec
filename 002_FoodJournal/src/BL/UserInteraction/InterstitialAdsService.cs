/*
 * Requests and shows interstitial and rewarded video ads through an advertisement service resolved
 * from the IOC container on first use. Init preloads the kinds of ad that the current interstitial
 * level and lock response call for. Shown ads, and rewarded-video attempts, share one static
 * LastShown timestamp that keeps them at least 240 seconds apart. Premium users and mock mode get
 * no ads.
 */
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Models;
using System;

namespace FoodJournal.BL.UserInteraction
{
    public class InterstitialAdsService : BLService
    {
        public static string InterstitialShown = "InterstitialShown";
        IAdvertisementService AdvertisementService;
        /// <summary>
        /// Static, so the spacing holds across every caller.
        /// </summary>
        public static DateTime LastShown = DateTime.MinValue;
        private static InterstitialAdsService instance;

        public static InterstitialAdsService Instance
        {
            get { return instance ?? (instance = new InterstitialAdsService()); }
        }

        public void Init()
        {
            if (IsMockMode) return;
            AppStats appStats = AppStats;
            // Level 0 and premium skip resolving the advertisement service entirely.
            if (appStats.IsPremium || appStats.CurrentInterstitialLevel == 0) return;
            if (AdvertisementService == null) AdvertisementService = IOCContainer.Resolve<IAdvertisementService>();
            if (appStats.CurrentInterstitialLevel >= 1) AdvertisementService.RequestInterstitial(false);
            // The unlock-style interstitial is preloaded whenever locked items may be answered
            // with an ad.
            if (appStats.CurrentInterstitialLevel == 2 || appStats.CurrentLockResponse ==2 || appStats.CurrentLockResponse == 3) AdvertisementService.RequestInterstitial(true);
            if (appStats.CurrentLockResponse == 3) AdvertisementService.RequestRewardedVideo(null);
        }

        private const int MinSecondsBetweenAds = 240;

        /// <summary>
        /// Ordinary calls show only when the current level reaches InterstitialLevel; unlock calls
        /// skip that check.
        /// </summary>
        public void ShowInterstitial(bool forunlock, int InterstitialLevel = 0)
        {
            if (IsMockMode) return;
            AppStats appStats = AppStats;
            if (appStats.IsPremium) return;
            if (!forunlock && appStats.CurrentInterstitialLevel < InterstitialLevel) return;
            if (AdvertisementService == null) AdvertisementService = IOCContainer.Resolve<IAdvertisementService>();
            // If the last ad was shown at 10:00:00, calls before 10:04:00 are suppressed and
            // recorded as a milestone event.
            if (DateTime.Now > LastShown.AddSeconds(MinSecondsBetweenAds))
            {
                LastShown = DateTime.Now;
                // On completion, InterstitialShown is posted on the UI thread with false as its
                // payload.
                if (forunlock) AdvertisementService.ShowInterstitial(true, () => MessageService.SendOnUIThread(instance, InterstitialShown, false));
                else AdvertisementService.ShowInterstitial(false, () => MessageService.SendOnUIThread(instance, InterstitialShown, false));
            }
            else Session.RecordMilestoneEvent("Interstitial Suppressed", forunlock.ToString());
        }

        public void ShowRewardedVideo(Action Reward)
        {
            AppStats appStats = AppStats;   
            // Rewarded videos are used only when the lock response is 3.
            if (appStats.CurrentLockResponse !=3) return;
            if (AdvertisementService == null) AdvertisementService = IOCContainer.Resolve<IAdvertisementService>();
            var previousShown = LastShown;
            // Stamping now applies the 240-second gap to the video as well.
            LastShown = DateTime.Now;       
            // The second callback preloads the next video; the third still grants the reward after
            // trying an unlock interstitial, timed from the ad before this video, which was not shown.
            AdvertisementService.ShowRewardedVideo(reward => Reward(), () => AdvertisementService.RequestRewardedVideo(null), () => { LastShown = previousShown; ShowInterstitial(true); Reward(); });
           
        }

    }
}
