/*
 * Wraps each slow server or database operation in a LongRunningAction, so a progress popup titled
 * from the app's resources can appear while the work runs in the background. Each method builds
 * the action and passes RunWithRetry a delegate. The normal paths of that delegate end by calling
 * Complete, which hands the caller's callback to the popup as its dismiss action, or Error, which
 * also hands the popup the stored delegate. The two download methods first try the local database
 * and return without creating any popup when it loads.
 */
using FoodJournal.PageModels.Base;
using FoodJournal.Resources;
using System;
using System.Threading.Tasks;
using FoodJournal.Controls;
using FoodJournal.Extensions;
using FoodJournal.PageModels;
using Xamarin.Forms;
using FoodJournal.Helpers;
using FoodJournal.Database.V3;
using FoodJournal.Database.Vision;
using FoodJournal.BL.Server;
using FoodJournal.BL.Sync;
using FoodJournal.BL.Database;
using FoodJournal.BL;

namespace FoodJournal.Services
{
    public class LongActionCoordinator : BLService
    {
        /// <summary>
        /// Success is reported by an alert on the main thread after the popup is completed with no
        /// dismiss action; OnSuccess runs once the alert is closed.
        /// </summary>
        public static void SendEmail(BasePageModel page, string Email, DateTime date1, DateTime date2, Action OnSuccess)
        {
            var action = new LongRunningAction("SendEmail", page, AppResources.Sending);
            action.RunWithRetry(async () =>
            {
                Session.RecordMilestoneEvent("SendEmail", "", "");
                var error = await JournalEmailService.Send(date1, date2);
                if (null == error)
                {
                    var msg = string.Format(AppResources.EmailSentSuccessfully, Email);
                    action.Complete(null);
                    Device.BeginInvokeOnMainThread(async () => { 
                        await page.CoreMethods.DisplayAlert(AppResources.EmailReport_ShowSettings, msg , AppResources.Ok);
                        OnSuccess();
                    });
                }
                else
                {
                    var msg = string.Format(AppResources.EmailSentFailure, error);
                    // Failure leaves the popup in an error state with cancel allowed and no
                    // dismiss action; the message embeds the error text returned by the email
                    // service.
                    action.Error(true, msg, null);
                }
            });

        }

        public static void SyncNow(BasePageModel page, Action OnSuccess)
        {
            var action = new LongRunningAction("SyncNow", page, AppResources.SignIn_SyncNow);
            action.RunWithRetry(async () =>
            {
                // The second value is the days since the last sync as a fractional number turned
                // into text, e.g. 1.5 when the last sync was 36 hours ago.
                Session.RecordMilestoneEvent("Manual Sync", DateTime.Now.Subtract(AppStats.LastSync).TotalDays.ToString(), "");
                // SyncTask reports whether the sync worked; on false the popup shows a retry
                // message with cancel allowed and no dismiss action.
                if (await SyncService.SyncTask(false))
                {
                    action.Complete(OnSuccess);
                }
                else
                {
                    action.Error(true, AppResources.Alert_PleaseTryAgain, null);
                }

            });
        }

        public static async Task DownloadDB(BasePageModel page, bool force, Action OnSuccess)
        {
            // The load runs off the caller's thread; when the local food database is already valid
            // nothing is downloaded, no popup is created and OnSuccess is not called.
            if (await Task.Run(() => FoodDatabase.Load(!force).IsValid))
            {
                return;
            }
        
            var action = new LongRunningAction("DownloadDB", page, AppResources.Alert_DownloadingTitle);
            action.RunWithRetry(() =>
                  {
                      // The work delegate is a plain Action, so the download itself is started in
                      // a further background task; Error hands this whole delegate to the popup.
                      Task.Run(async () =>
                      {
                          Session.RecordTrace("LongActionCoordinator.DownloadDatabase");

                          if (await FoodDatabaseService.DownloadDatabase())
                          {
                              action.Complete(OnSuccess);
                          }
                          else
                          {
                              // CancelAllowed is the inverse of force: a forced download (force =
                              // true) passes false, so its error popup offers no cancel, while an
                              // unforced one does.
                              action.Error(!force, AppResources.Alert_PleaseTryAgain, null);
                          }
                          // This trace marks the end of an attempt and is written after either
                          // branch.
                          Session.RecordTrace("LongActionCoordinator.DownloadDatabase D");
                      });
                  });
        }


        public static async Task DownloadVisionDB(BasePageModel page, bool force, Action OnSuccess)
        {

            // Unlike DownloadDB, the vision load takes nothing from force; here force only decides
            // whether the error popup allows cancelling.
            if (await Task.Run(() => VisionDatabase.Load()))
            {
                return;
            }

            var action = new LongRunningAction("DownloadVisionDB", page, AppResources.Alert_DownloadingTitle);
            action.RunWithRetry(() =>
            {
                Task.Run(async () =>
                {
                    Session.RecordTrace("LongActionCoordinator.DownloadVisionDB");
                    if (await VisionDatabaseService.DownloadDatabase())
                    {
                        action.Complete(OnSuccess);
                    }
                    else
                    {
                        action.Error(!force, AppResources.Alert_PleaseTryAgain, null);
                    }
                    Session.RecordTrace("LongActionCoordinator.DownloadVisionDB D");
                });
            });
        }



      
        public static void RequestLoginPin(BasePageModel page, Action OnSuccess, Action OnFailure)
        {
            var action = new LongRunningAction("RequesLogInPin", page, AppResources.SignIn_SigningIn);
            action.RunWithRetry(async () =>
            {
                switch (await SignInService.RequestLoginPin())
                {
                    case SignInService.RequestPinInResponse.OK:
                        action.Complete(OnSuccess);
                        break;
                    // An Error response is not offered as a retry: the popup completes with
                    // OnFailure as its dismiss action and the free-trial dialog is opened on the
                    // main thread.
                    case SignInService.RequestPinInResponse.Error:
                        action.Complete(OnFailure);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            PaymentPopup.ShowStartFreeTrialDialog(page, "SignIn", true);
                        });
                        break;
                    // Any other response shows a retryable error with OnFailure as the dismiss
                    // action.
                    default:
                        action.Error(true, AppResources.Alert_PleaseTryAgain, OnFailure);
                        break;
                }
            });
        }

        public static void ValidateLoginPin(BasePageModel page, Action OnSuccess, Action OnFailure)
        {
            var action = new LongRunningAction("ValidateLoginPin", page, AppResources.SignIn_SigningIn);
            action.RunWithRetry(async () =>
            {
                // A sync must work before the PIN is checked; if it fails, result becomes Unknown
                // and falls through to the retryable error at the end.
                SignInService.ValidatePinInResponse result = (await SyncService.SyncTask(false) ?
                    SignInService.ValidatePinInResponse.OK : SignInService.ValidatePinInResponse.Unknown);

                if (result == SignInService.ValidatePinInResponse.OK)
                {
                    result = await SignInService.ValidateLoginPin();
                }

                if (result == SignInService.ValidatePinInResponse.OK)
                {
                    // The start time lets the milestone event report how long the follow-up sync
                    // took, e.g. 1200 for a 1.2 second sync; the outcome of that sync is not
                    // checked.
                    var now = DateTime.Now;
                    await SyncService.SyncTask(false);
                    Session.RecordMilestoneEvent("Log-in Sync", UserSettings.OnboardingGoal.ToString(), DateTime.Now.Subtract(now).TotalMilliseconds.ToString());
                    action.Complete(OnSuccess);
                }
                else if (result == SignInService.ValidatePinInResponse.Invalid)
                {
                    action.Complete(OnFailure);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await page.CoreMethods.DisplayAlert(AppResources.SignIn_SigningIn, AppResources.Alert_InvalidPin, AppResources.Ok);
                    });
                }
                else if (result == SignInService.ValidatePinInResponse.Expired)
                {
                    // A new PIN is requested before the user is told the old one expired; the
                    // outcome of that request is ignored.
                    await SignInService.RequestLoginPin();
                    action.Complete(OnFailure);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await page.CoreMethods.DisplayAlert(AppResources.SignIn_SigningIn, AppResources.Alert_PinExpired, AppResources.Ok);
                    });
                }
                else
                {
                    // Covers Unknown from a failed first sync and any other response from
                    // ValidateLoginPin.
                    action.Error(true, AppResources.Alert_PleaseTryAgain, OnFailure);
                }
            });
        }

        public static void SignOut(bool DeleteAccount, BasePageModel page, Action OnSuccess, Action OnFailure)
        {
            var action = new LongRunningAction("SignOut", page, AppResources.SignIn_SigningOut);
            action.RunWithRetry(async () =>
            {
                // Logging out is only tried after a sync that worked; a failure at either step
                // reports a retryable error with OnFailure as the dismiss action.
                bool bWorked = await SyncService.SyncTask(false);
                if (bWorked)
                {
                    bWorked = await SignInService.LogOut(DeleteAccount);
                }

                if (bWorked)
                {
                    // The outcome of this final sync is not checked before completing.
                    await SyncService.SyncTask(false);
                    action.Complete(OnSuccess);
                }
                else
                {
                    action.Error(true, AppResources.Alert_PleaseTryAgain, OnFailure);
                }
            });
        }

        public static void QueryMoreFoods(BasePageModel page, string query, int pageId, Action<string, Framework.Models.MoreFoodItem> morefoodreceived, Action<string,int> onCompletelyFinished)
        {
            var action = new LongRunningAction("QueryMoreFoods", page, AppResources.MoreOptions2);
            action.RunWithRetry(async () =>
            {
                // Results reach the caller through the two callbacks passed straight to the
                // service; the popup is completed, with no dismiss action, only after
                // GetMoreFood's task finishes.
                await MoreFoodService.GetMoreFood(query, pageId, morefoodreceived, onCompletelyFinished);
                action.Complete(null);
            });
        }
    }
}
