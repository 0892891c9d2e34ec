/*
 * Drives a popup shown while a background operation runs. The constructor puts it in Running, and
 * the caller later reports the outcome through Error or Complete. Every state change goes through
 * SetCurrentState, which works out whether the progress bar, the retry button and the main button
 * are visible. The caller supplies three callbacks: CleanupAction runs on every dismissal,
 * TryAgainAction is re-run from the retry button after the popup returns to Running, and
 * DismissAction runs on the main thread after the popup closes. In the Error state the main button
 * either dismisses the popup or, when cancelling is not allowed, opens a feedback email tagged
 * with Source.
 */
using System;
using System.Windows.Input;
using FoodJournal.Helpers;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.Resources;
using Xamarin.Forms;
using FoodJournal.Extensions;

namespace FoodJournal.PageModels
{
    public class LongRunningActionPopupPageModel : BasePageModel
    {
        /// <summary>
        /// Passed to PhoneActions.SendEmail when the user sends feedback from an Error state that
        /// cannot be cancelled.
        /// </summary>
        public string Source;
        string title;
        public string Title
        {
            get => title;
            set
            {
                if (String.Equals(title, value, StringComparison.Ordinal)) return;
                title = value;
                RaisePropertyChanged();
            }
        }

        bool progressBarVisible;
        public bool ProgressBarVisible
        {
            get => progressBarVisible;
            set
            {
                if (progressBarVisible == value) return;
                progressBarVisible = value;
                RaisePropertyChanged();
            }
        }

        string primaryMessage;
        public string PrimaryMessage
        {
            get => primaryMessage;
            set
            {
                if (String.Equals(primaryMessage, value, StringComparison.Ordinal)) return;
                primaryMessage = value;
                RaisePropertyChanged();
            }
        }

        string secondaryMessage;
        public string SecondaryMessage
        {
            get => secondaryMessage;
            set
            {
                if (String.Equals(secondaryMessage, value, StringComparison.Ordinal)) return;
                secondaryMessage = value;
                RaisePropertyChanged();
            }
        }

        bool tryAgainVisible;
        public bool TryAgainVisible
        {
            get => tryAgainVisible;
            set
            {
                if (tryAgainVisible == value) return;
                tryAgainVisible = value;
                RaisePropertyChanged();
            }
        }

        bool buttonVisible;
        public bool ButtonVisible
        {
            get => buttonVisible;
            set
            {
                if (buttonVisible == value) return;
                buttonVisible = value;
                RaisePropertyChanged();
            }
        }

        string buttonText;
        public string ButtonText
        {
            get => buttonText;
            set
            {
                if (String.Equals(buttonText, value, StringComparison.Ordinal)) return;
                buttonText = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Error and Complete set these callbacks, and each call replaces the earlier value, so a
        /// retry that ends in Error again installs fresh actions.
        /// </summary>
        public Action TryAgainAction;
        public Action DismissAction;
        public Action CleanupAction;

        /// <summary>
        /// Set by Error; it decides whether the main button in the Error state dismisses the popup
        /// or sends a feedback email.
        /// </summary>
        public bool CancelAllowed;

        /// <summary>
        /// Each read builds a new SafeCommand. CurrentState therefore raises change notifications
        /// for both command properties, so bindings fetch them again.
        /// </summary>
        public ICommand TryAgainCommand => new SafeCommand(ExecuteTryAgainCommand);
        public ICommand ButtonCommand => new SafeCommand(ExecuteButtonCommand);

        public LongRunningActionPopupPageModel(string Source, string Title, Action CleanupAction)
        {   
            this.Source = Source;
            this.Title = Title;
            this.CleanupAction = CleanupAction;
            Start();
        }

        public enum State
        {
            Running, Error, Finished, Dismissed
        }

        State currentstate;
        public State CurrentState
        {
            get => currentstate;
            set
            {
                if (currentstate == value) return;
                currentstate = value;
                RaisePropertyChanged(nameof(TryAgainCommand));
                RaisePropertyChanged(nameof(ButtonCommand));
                RaisePropertyChanged(nameof(CurrentState));
            }
        }

        public void Start()
        {
            PrimaryMessage = AppResources.PleaseWait;
            SecondaryMessage = "";
            SetCurrentState(State.Running);
        }

        /// <summary>
        /// Shows ErrorMessage with the connection hint as secondary text. With CancelAllowed the
        /// main button reads Cancel and dismisses; otherwise it shows the feedback-email label and
        /// sends email.
        /// </summary>
        public void Error(bool CancelAllowed, string ErrorMessage, Action TryAgainAction, Action DismissAction)
        {
            this.CancelAllowed = CancelAllowed;
            PrimaryMessage = ErrorMessage;
            SecondaryMessage = AppResources.Alert_Connected;
            this.TryAgainAction = TryAgainAction;
            this.DismissAction = DismissAction;
            ButtonText = CancelAllowed ? AppResources.Cancel : AppResources.Feedback_Email;
            SetCurrentState(State.Error);
        }

        public void Complete(string SuccessMessage, Action DismissAction)
        {
            this.DismissAction = DismissAction;
            // A null message means there is nothing to show, so the popup closes at once instead
            // of entering Finished.
            if (SuccessMessage == null)
            {
                Dismiss();
            }
            else
            {
                PrimaryMessage = SuccessMessage;
                SecondaryMessage = "";
                ButtonText = AppResources.Ok;
                SetCurrentState(State.Finished);
            }
        }

        public void Dismiss()
        {
            // Written to the field rather than the property, so no change notification fires and
            // the visibility flags keep their last values while the popup closes.
            currentstate = State.Dismissed;
            // Cleanup runs synchronously on the calling thread, before the popup is closed and
            // before DismissAction.
            if (CleanupAction != null)
            {
                CleanupAction();
            }
            // Closing and DismissAction are queued to the UI thread with closing first, so
            // DismissAction runs after the popup is gone.
            Device.BeginInvokeOnMainThread(() =>
            {
                CoreMethods.ClosePopup();
                if (DismissAction != null)
                {
                    DismissAction();
                }
            });
        }

        void ExecuteTryAgainCommand()
        {
            Session.RecordEvent("LongRunningAction.TryAgain");
            // Resets the popup to Running before retrying, so the retried work can report again
            // through Error or Complete.
            Start();
            TryAgainAction();
        }

        void ExecuteButtonCommand()
        {
            Session.RecordEvent("LongRunningAction.Execute");
            // In Error the button's effect follows CancelAllowed; in Finished it simply dismisses.
            if (CurrentState == State.Error)
            {
                if (CancelAllowed)
                {
                    Dismiss();
                }
                else
                {
                    PhoneActions.SendEmail(Source, this);
                }
            }
            else
            {
                Dismiss();
            }
        }


        /// <summary>
        /// The one place that maps state to visibility: Running shows only the progress bar, Error
        /// shows the retry and main buttons, and Finished shows only the main button.
        /// </summary>
        void SetCurrentState(State state)
        {
            CurrentState = state;
            ProgressBarVisible = currentstate == State.Running;
            TryAgainVisible = currentstate == State.Error;
            ButtonVisible = currentstate != State.Running;
        }
    }
}
