/*
 * Runs one-shot speech recognition on Android. It starts the platform recognizer activity from the
 * current MainActivity and passes the first result to a callback supplied by the caller.
 * RecognizeOne stores the callback and subscribes to the activity's result event before starting
 * the recognizer. The handler unsubscribes once a result with its request code arrives. Only one
 * callback is held, so a second call before the result arrives replaces the first.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Speech;
using Android.Views;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Logging;
using Plugin.CurrentActivity;
using System;

[assembly: Xamarin.Forms.Dependency(typeof(FoodJournal.Droid.Services.SpeechService))]
namespace FoodJournal.Droid.Services
{
    /// <summary>
    /// Android implementation of the ISpeechService
    /// </summary>
    public class SpeechService : ISpeechService
    {
        /// <summary>
        /// The callback for the request in flight, overwritten by each RecognizeOne call.
        /// </summary>
        private Action<string> ReturnAction;
        /// <summary>
        /// Request code that separates this recognizer's result from other activity results.
        /// </summary>
        private readonly int VOICE = 10;

        public bool Supported => true;

        public void RecognizeOne(Action<string> ReturnAction)
        {
            this.ReturnAction = ReturnAction;
            var activity = CrossCurrentActivity.Current.Activity as MainActivity;
            try
            {
                // Subscribed before the activity starts, so the result cannot arrive unobserved.
                // The catch removes the subscription when no recognizer activity exists.
                activity.ActivityResult += Activity_ActivityResult;
                var voiceIntent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
                voiceIntent.PutExtra(RecognizerIntent.ExtraLanguageModel, "free_form");
                voiceIntent.PutExtra(RecognizerIntent.ExtraSpeechInputCompleteSilenceLengthMillis, 1500);
                voiceIntent.PutExtra(RecognizerIntent.ExtraSpeechInputPossiblyCompleteSilenceLengthMillis, 1500);
                // Values are in milliseconds: 1500 ms of silence may end input, and 15000 ms is
                // the minimum input length.
                voiceIntent.PutExtra(RecognizerIntent.ExtraSpeechInputMinimumLengthMillis, 15000);
                voiceIntent.PutExtra(RecognizerIntent.ExtraMaxResults, 1);
                voiceIntent.PutExtra(RecognizerIntent.ExtraLanguage, Java.Util.Locale.Default.ToLanguageTag());

                activity.StartActivityForResult(voiceIntent, VOICE);
            }
            catch (ActivityNotFoundException ex)
            {
                activity.ActivityResult -= Activity_ActivityResult;
                Logger.Warning(ex, nameof(RecognizeOne));
            }
        }

        private void Activity_ActivityResult(object sender, ActivityResultEventArgs e)
        {
            try
            {
                // Results with other request codes are ignored and leave the handler subscribed.
                if (e.requestCode == VOICE)
                {
                    ((MainActivity)sender).ActivityResult -= Activity_ActivityResult;
                    // A cancelled or failed result invokes no callback. An Ok result with no
                    // matches invokes the callback with null.
                    if (e.resultCode == Result.Ok)
                    {
                        var matches = e.data.GetStringArrayListExtra(RecognizerIntent.ExtraResults);
                        if (matches.Count != 0)
                        {
                            var textInput = matches[0];
                            ReturnAction.Invoke(textInput);
                        }
                        else
                            ReturnAction.Invoke(null);
                    }
                }
            }
            catch(Exception ex)
            {
                // Exceptions, including any thrown by the callback, are logged as warnings and not
                // passed back to the activity.
                Logger.Warning(ex, nameof(Activity_ActivityResult));
            }
        }
    }
}
