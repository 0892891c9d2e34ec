/*
 * Handles app rating on Android without an in-app prompt.
 */
using Android.Content;
using FoodJournal.Framework.Interfaces;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(FoodJournal.Droid.Services.RatingService))]
namespace FoodJournal.Droid.Services
{
    /// <summary>
    /// No in-app rating prompt: rating opens the app's store page.
    /// </summary>
    public class RatingService : IRatingService
    {
        public bool HasNativeRatingPrompt => false;

        public void ShowNativeRatingPrompt()
        {
        }

        public void NavigateToRatingPage()
        {
            var activity = CrossCurrentActivity.Current.Activity;
            // Builds the Google Play details link from the app's package name.
            var uri = Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + activity.PackageName);
            activity.StartActivity(new Intent(Intent.ActionView, uri));
        }
    }
}
