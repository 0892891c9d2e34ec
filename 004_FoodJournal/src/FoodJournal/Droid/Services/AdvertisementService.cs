/*
 * Implements the advertisement service with no ads, so every request is ignored.
 */
using System;
using FoodJournal.Framework.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(FoodJournal.Droid.Services.AdvertisementService))]
namespace FoodJournal.Droid.Services
{
    /// <summary>
    /// No ad network here: no ad is ever available.
    /// </summary>
    public class AdvertisementService : IAdvertisementService
    {
        public bool IsSupported() => false;
        public void RequestInterstitial(bool forunlock) { }
        public void ShowInterstitial(bool forunlock, Action callbackShowingAd) { }
        public void RequestRewardedVideo(Action callbackVideoLoaded) { }
        /// <summary>
        /// The rewarded-video request reports failure at once, on the caller's thread, so callers
        /// waiting on a callback still go on.
        /// </summary>
        public void ShowRewardedVideo(Action<int> callbackRewardEarned, Action callbackVideoClosed, Action callbackVideoNotAvailable) => callbackVideoNotAvailable();
        public void Disable() { }
    }
}
