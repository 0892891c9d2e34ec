/*
 * Exposes speech recognition from a platform-specific ISpeechService, resolved from the app's
 * container when the object is built, and asks the user for speech permission. Support checks and
 * recognition go straight to that platform service, and RecognizeOne hands it the callback that
 * receives the recognized text. Permission requests are guarded by a static flag shared by every
 * instance.
 */
using System;
using System.Threading.Tasks;
using FoodJournal.Framework.Interfaces;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using Xamarin.Forms;

namespace FoodJournal.Services
{
    public class SpeechService
    {
        readonly ISpeechService platformService;

        public SpeechService()
        {
            platformService = Framework.IOCContainer.Resolve<ISpeechService>();
        }

        public bool DeviceSupportsSpeech
        {
            get { return platformService.Supported; }
        }


        public void RecognizeOne(Action<string> ReturnAction)
        {
            platformService.RecognizeOne(ReturnAction);
        }

        /// <summary>
        /// While a permission request is in progress, any further call returns false at once
        /// instead of waiting.
        /// </summary>
        static bool InHere = false;
        public async Task<bool> RequestSpeechPermissions()
        {
            if (InHere)
            {
                return false;
            }
            InHere = true;
            try
            {
                // On Android true is returned without checking or requesting any permission.
                if (Device.RuntimePlatform == Device.Android)
                {

                    return true;
                }

                var micStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Speech);


                // The user is only asked when the current status is not Granted; both the request
                // and the status it yields are recorded as session events.
                if (micStatus != PermissionStatus.Granted)
                {
                    var session = Framework.IOCContainer.Resolve<ISessionService>();
                    session.RecordEvent("RequestSpeechPermissions");
                    micStatus = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Speech))[Permission.Speech];
                    session.RecordEvent("SpeechPermissions.Status", micStatus.ToString());
                }

                // Only Granted allows speech. Any other status, such as Restricted, Denied or
                // Unknown, returns false.
                if (micStatus != PermissionStatus.Granted)
                {
                    return false;
                }
             return true;
            }
            finally
            {
                 // The reset runs on every exit of the call that set the flag, including exceptions.
                 InHere = false;
            }
        }

    }
}
