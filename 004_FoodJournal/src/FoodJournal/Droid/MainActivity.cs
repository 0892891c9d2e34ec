using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Performance;
using FoodJournal.Services;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Xamarin.ANRWatchDog;
using Xamarin.Forms.Platform.Android;

namespace FoodJournal.Droid
{
    /// <summary>
    /// The activity Android starts: sets up Xamarin.Forms, the log sink and the boot log, registers the platform
    /// services and starts the app, as the desktop host does on a machine without Android.
    /// </summary>
    [Activity(Label = "FoodJournal", MainLauncher = true, Theme = "@style/Theme.AppCompat.Light.NoActionBar",
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Raised for every activity result; SpeechService picks out its own request code.
        /// </summary>
        public event EventHandler<ActivityResultEventArgs> ActivityResult;

        /// <summary>
        /// Set by the live camera view (RTView), which releases the camera while the app is paused.
        /// </summary>
        public static Action OnPauseCameraAction, OnResumeCameraAction;

        /// <summary>
        /// One watchdog for the process, even when Android creates the activity again.
        /// </summary>
        static ANRWatchDog watchDog;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);

            LogSink.Assign();
            BootPerformanceLog.Start();
            BootPerformanceLog.SetUIThreadID();

            if (watchDog == null)
            {
                watchDog = new ANRWatchDog();
                watchDog.SetANRListener(new ANRReporter()).Start();
            }

            // The platform services register themselves through their [assembly: Dependency] attributes.
            App.RegisterDependencyServices();

            var isTablet = Resources.Configuration.SmallestScreenWidthDp >= 600;
            LoadApplication(new App(true, isTablet));
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            ActivityResult?.Invoke(this, new ActivityResultEventArgs { requestCode = requestCode, resultCode = resultCode, data = data });
        }

        /// <summary>
        /// Hands the answer to a permission request (CameraService asks for the camera and storage) to Plugin.Permissions,
        /// which completes the request it is waiting on.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnPause()
        {
            base.OnPause();
            OnPauseCameraAction?.Invoke();
        }

        protected override void OnResume()
        {
            base.OnResume();
            OnResumeCameraAction?.Invoke();
        }

        /// <summary>
        /// Reports a frozen UI thread as an error, with the app's state in ExtendedANRError, instead of ending the app.
        /// </summary>
        class ANRReporter : ANRWatchDog.IANRListener
        {
            public void OnAppNotResponding(ANRError error)
            {
                Logger.Error(new ExtendedANRError(error));
            }
        }
    }
}
