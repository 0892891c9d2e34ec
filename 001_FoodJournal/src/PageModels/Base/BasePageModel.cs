/*
 * Common base for the app's page models, built on FreshMvvm. Services and settings are resolved
 * from IOCContainer on every access rather than cached. The constructor subscribes to
 * premium-change and data-file messages, and those subscriptions are dropped once the page is
 * popped. Navigation helpers wrap CoreMethods calls and log exceptions as warnings instead of
 * letting them propagate. Pushes and alerts share one static DoubleEventSupressor and are skipped
 * whenever its Proceed returns false.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using FoodJournal.BL.Store;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Performance;
using FoodJournal.Messages;
using FoodJournal.MvvmHelpers;
using FreshMvvm;
using Plugin.Permissions;
using Xamarin.Forms;
using Plugin.Permissions.Abstractions;
using FoodJournal.Helpers;
using Plugin.Media.Abstractions;
using FoodJournal.Framework.Utils;
using FoodJournal.Resources;
using Microsoft.AppCenter.Crashes;
using Plugin.Messaging.Abstractions;
using Plugin.Messaging;

namespace FoodJournal.PageModels.Base
{
    [BootLimit(0)]
    public class BasePageModel : FreshBasePageModel
    {

        /// <summary>
        /// Static, so one instance is shared by every page model; SafePushPageModel and both
        /// DisplayAlert overloads check it.
        /// </summary>
        static DoubleEventSupressor lastPushed = new DoubleEventSupressor(500);

        /// <summary>
        /// Resolved from the container on each read, so callers always get whatever is registered
        /// at that moment.
        /// </summary>
        protected ISessionService Session
        {
            get { return IOCContainer.Resolve<ISessionService>(); }
        }
        protected ILocalStorage Storage
        {
            get { return IOCContainer.Resolve<ILocalStorage>(); }
        }

        protected UserSettings UserSettings
        {
            get { return Storage.UserSettings; }
        }

        protected AppStats AppStats
        {
            get { return Storage.AppStats; }
        }

        protected IUserSettingsRepository UserSettingsRepository
        {
            get { return IOCContainer.Resolve<IUserSettingsRepository>(); }
        }

        protected IAppStatsRepository AppStatsRepository
        {
            get { return IOCContainer.Resolve<IAppStatsRepository>(); }
        }

        /// <summary>
        /// Subscribe runs during construction, so a subclass override of Subscribe runs before the
        /// subclass constructor body.
        /// </summary>
        public BasePageModel()
        {
            // Paired with OnPageWasPopped, which undoes the Subscribe call made just below.
            this.PageWasPopped += OnPageWasPopped;
            BootPerformanceLog.RecordClass(this);
            Subscribe();
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            Session.RecordTrace($"{this.ToString()}.ViewIsAppearing");
            StaticSettings.LastView = (this.ToString());
            // With a null sender the trace and LastView are still recorded, but the base FreshMvvm
            // handling is skipped.
            if (sender != null)
            {
                base.ViewIsAppearing(sender, e);
            }
        }

        void OnPageWasPopped(object sender, EventArgs eventArgs)
        {
            // The handler detaches itself first, so Unsubscribe runs only once for each
            // constructor call.
            this.PageWasPopped -= OnPageWasPopped;
            this.Unsubscribe();
        }

        #region subscriptions

        protected virtual void Subscribe()
        {
            // The bool carried by the message becomes the IsPremium argument of the virtual
            // OnPremiumChanged.
            MessagingCenter.Subscribe<StoreInfo, Boolean>(this, StoreInfo.PremiumChanged, (a, b) => OnPremiumChanged(b));

            DataMessage.Subscribe(this, DataMessage.Message.DataFileChanged, OnDataFileChanged);
        }

        protected virtual void Unsubscribe()
        {
            // The sender type, argument type and message name must match those in Subscribe, or
            // the registration is not removed.
            MessagingCenter.Unsubscribe<StoreInfo, Boolean>(this, StoreInfo.PremiumChanged);

            DataMessage.Unsubscribe(this, DataMessage.Message.DataFileChanged);
        }



        protected virtual void OnPremiumChanged(bool IsPremium)
        {
            Session.RecordTrace("BasePageModel.OnPremiumChanged", IsPremium.ToString());
            // The non-short-circuit & evaluates both sides. The thank-you alert appears only when
            // this page was the last one to show the payment popup and the new status is premium.
            if ((PaymentPopup.LastContainerPage == this) & IsPremium)
            {
                // This is the three-argument overload, which is not awaited and goes through the
                // shared suppressor, so it can be skipped.
                DisplayAlert(AppResources.About_PremiumVersionText, AppResources.subscription_thanks, AppResources.Ok);
            }
        }



        /// <summary>
        /// Empty hook; subclasses override it to react to the data file changing.
        /// </summary>
        protected virtual void OnDataFileChanged(DataMessage dataMessage)
        {

        }
        #endregion


        #region navigate

        /// <summary>
        /// THIS CONVERTS A FUNCTION THAT RETURNS THE DATA TO A COMMAND
        /// YOU NEED TO PUSH THE COMMAND TO YOUR CLASS
        /// </summary>
        protected ICommand SafePushPageModelCommand<TPageModel>(Func<object> GetData, bool modal = false, bool animate = true) where TPageModel : FreshBasePageModel
        {
            return new FoodJournal.MvvmHelpers.SafeCommand(() =>
            {
                // GetData may be null, in which case the page is pushed with null data.
                SafePushPageModel<TPageModel>(GetData?.Invoke(), modal, animate);
            });
        }
        protected ICommand SafePushPageModelCommand<TObject, TPageModel>(Func<TObject, object> GetData, bool modal = false, bool animate = true) where TPageModel : FreshBasePageModel
        {
            return new FoodJournal.MvvmHelpers.SafeCommand<TObject>((TObject t) =>
            {
                // GetData receives the command parameter and turns it into the navigation data.
                SafePushPageModel<TPageModel>(GetData(t), modal, animate);
            });
        }

        /// <summary>
        /// Because this is async void, callers cannot await the pop; any failure is logged as a
        /// warning.
        /// </summary>
        protected async void SafePopPageModel(object returnedData = null, bool modal = false, bool animate = true)
        {
            try
            {
                // The modal argument is overwritten, so every pop is non-modal whatever the caller
                // passes.
                modal = false;
                await CoreMethods.PopPageModel(returnedData, modal, animate);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "Class", this.ToString(), "SafePopPageModel");
            }
        }

        protected async void SafePopToRoot(bool animate = true)
        {
            try
            {
                await CoreMethods.PopToRoot(animate);
            }
            catch (Exception ex)
            {

                Logger.Warning(ex, "Class", this.ToString(), "SafePopToRoot");
            }
        }

        protected virtual async void SafePushPageModel<TPageModel>(object data = null, bool modal = false, bool animate = true) where TPageModel : FreshBasePageModel
        {

            try
            {
                Session.RecordEvent($"Pushing {typeof(TPageModel).Name}");
                // As with popping, every push is non-modal.
                modal = false;

                // The event is recorded before this check, so a suppressed push still appears in
                // the session log.
                if (!lastPushed.Proceed()) { return; }

                await CoreMethods.PushPageModel<TPageModel>(data, modal, animate);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "Class", this.ToString(), "SafePushPageModel");
            }
        }
        #endregion


        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            // A suppressed alert returns false, which the caller cannot tell apart from the user
            // choosing cancel.
            if (!lastPushed.Proceed()) { return false; }

            bool result = await CoreMethods.DisplayAlert(title, message, accept, cancel);
            return result;
        }

        public async void DisplayAlert(string title, string message, string cancel)
        {
            if (!lastPushed.Proceed()) { return; }
            await CoreMethods.DisplayAlert(title, message, cancel);
        }

        protected async void RequestPermissionsFromSetting()
        {
            // Only iOS shows the prompt; on other platforms the method does nothing.
            if (Device.RuntimePlatform == Device.iOS)
            {
                var openSetting = await DisplayAlert(AppResources.Alert_NoCameraPermissions, AppResources.Alert_OpenSettingsForPermissions, AppResources.Ok, AppResources.Cancel);
                if (openSetting)
                {
                    CrossPermissions.Current.OpenAppSettings();
                }
            }
        }
    }
}
