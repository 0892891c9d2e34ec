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
        /// Static flag shared by all instances. A second call made while a request is pending
        /// returns false rather than opening another prompt.
        /// </summary>
        static bool InHere = false;
        public async Task<bool> RequestSpeechPermissions()
        {
            try
            {
                if (InHere)
                {
                    return false;
                }
                InHere = true;

                // Android is reported as granted without checking or asking for permission.
                if (Device.RuntimePlatform == Device.Android)
                {

                    return true;
                }

                var micStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Speech);


                if (micStatus != PermissionStatus.Granted)
                {
                    var session = Framework.IOCContainer.Resolve<ISessionService>();
                    session.RecordEvent("RequestSpeechPermissions");
                    // Only the Speech entry of the returned dictionary is read. The prompt is
                    // shown only when the permission is not already granted.
                    micStatus = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Speech))[Permission.Speech];
                    session.RecordEvent("SpeechPermissions.Status", micStatus.ToString());
                }

                // Restricted counts as allowed, the same as Granted. Any other status, such as
                // Denied or Unknown, returns false.
                if (micStatus != PermissionStatus.Restricted && micStatus != PermissionStatus.Granted)
                {
                    return false;
                }
             return true;
            }
            finally
            {
                 // The reset runs on every exit, including the early false return and exceptions.
                 // That early return also clears the flag set by the call still in progress.
                 InHere = false;
            }
        }

    }
}
