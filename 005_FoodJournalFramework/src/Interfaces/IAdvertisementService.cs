using System;

using FoodJournal.Framework.Logging;

namespace FoodJournal.Framework.Interfaces
{
	/// <summary>
	/// Platform ad contract, called only where IsSupported returns true.
	/// </summary>
	public interface IAdvertisementService
	{
		bool IsSupported();

		void RequestInterstitial(bool forunlock);

		void ShowInterstitial(bool forunlock, Action callbackShowingAd);   // Called when the ad is about to blocks the app from interacting with the user. 

		void RequestRewardedVideo(Action callbackVideoLoaded);

		/// <summary>
		/// Only one of the callbacks is expected per outcome; the int argument is the reward
		/// amount.
		/// </summary>
		void ShowRewardedVideo(Action<int> callbackRewardEarned, Action callbackVideoClosed, Action callbackVideoNotAvailable);

		void Disable();
	}
}
