/*
 * Shares text through Android's chooser, with Title used as both the subject and the chooser
 * heading.
 */
using Android.Content;
using FoodJournal.Framework.Interfaces;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(FoodJournal.Droid.Services.ShareService))]
namespace FoodJournal.Droid.Services
{
    /// <summary>
    /// Opens Android's share chooser with the plain text of the message.
    /// </summary>
    public class ShareService : IShareService
    {
        public void StartShareActivity(string Title, string PlainMessage, string HtmlMessage)
        {
            var intent = new Intent(Intent.ActionSend);
            intent.SetType("text/plain");
            intent.PutExtra(Intent.ExtraSubject, Title);
            intent.PutExtra(Intent.ExtraText, PlainMessage);
            CrossCurrentActivity.Current.Activity.StartActivity(Intent.CreateChooser(intent, Title));
        }
    }
}
