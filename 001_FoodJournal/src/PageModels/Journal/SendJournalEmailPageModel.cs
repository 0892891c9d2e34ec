/*
 * Collects the email settings and sends the journal for the range date1 to date2 by email. The
 * constructor pre-fills the form from UserSettings and re-runs Recalculate on any change to either
 * email model. The validation message stays hidden until the first Send, which switches _isFirst
 * off. After that, edits update the message live. Send saves the form back to UserSettings, then
 * hands off to LongActionCoordinator, which pops to the root page when it finishes.
 */
using System;
using FoodJournal.Framework.Models;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using System.Windows.Input;
using FoodJournal.Models;
using FoodJournal.Services;
using Xamarin.Forms;

namespace FoodJournal.PageModels.Journal
{
    public class SendJournalEmailPageModel : BasePageModel
    {
        #region properties

        bool _isRepliesEnabled;
        public bool IsRepliesEnabled
        {
            get => _isRepliesEnabled;
            set
            {
                if (_isRepliesEnabled == value)
                    return;

                _isRepliesEnabled = value;
                // Raising SendCommand makes bindings fetch a new command instance, since the
                // property creates one per get.
                RaisePropertyChanged(nameof(SendCommand));
                RaisePropertyChanged(nameof(IsRepliesEnabled));
            }
        }

        string _fromName;
        public string FromName
        {
            get => _fromName;
            set
            {
                // Uses an ordinal comparison, so names differing only in case still count as a
                // change.
                if (String.Equals(_fromName, value, StringComparison.Ordinal))
                    return;

                _fromName = value;
                RaisePropertyChanged(nameof(SendCommand));
                RaisePropertyChanged(nameof(FromName));
            }
        }
        
        bool _isValidationErrorMessageVisible;
        public bool IsValidationErrorMessageVisible
        {
            get => _isValidationErrorMessageVisible;
            set
            {
                if (_isValidationErrorMessageVisible == value)
                    return;

                _isValidationErrorMessageVisible = value;
                RaisePropertyChanged(nameof(IsValidationErrorMessageVisible));
            }
        }

        public ValidateEmailModel ToEmailModel { get; }
        public ValidateEmailModel FromEmailModel { get; }

        public ICommand SendCommand => new SafeCommand(ExecuteDoneCommand);

        #endregion

        public SendJournalEmailPageModel()
        {
            ToEmailModel = new ValidateEmailModel();
            FromEmailModel = new ValidateEmailModel();

            ToEmailModel.Email = UserSettings.EmailAddress;
            IsRepliesEnabled = UserSettings.IsRepliesEnabled;
            FromName = UserSettings.FromName;
            FromEmailModel.Email = UserSettings.FromEmail;
            ToEmailModel.PropertyChanged += (a, b) => Recalculate();
            FromEmailModel.PropertyChanged += (a, b) => Recalculate();
        }

        /// <summary>
        /// Keeps the error message hidden while the constructor pre-fills the form and until the
        /// user first presses Send.
        /// </summary>
        bool _isFirst = true;
        void Recalculate()
        {
            if (_isFirst)
                return;

            // With replies enabled, both addresses must be valid; otherwise only the recipient
            // address is checked.
            if (IsRepliesEnabled)
                IsValidationErrorMessageVisible = !ToEmailModel.IsValid || !FromEmailModel.IsValid;
            else
                IsValidationErrorMessageVisible = !ToEmailModel.IsValid;
        }

        DateTime date1, date2;
        public override void Init(object initData)
        {
            // A single DateTime becomes a one-day range, which is what JournalPageModel.SendMail
            // passes. Any other value must be a Tuple of two DateTimes, or the cast throws.
            if (initData is DateTime)
            {
                date1 = date2 = (DateTime) initData;
                return;
            }

            var (item1, item2) = (Tuple<DateTime, DateTime>)initData;
            date1 = item1;
            date2 = item2;
        }

        bool CanExecuteDoneCommand()
        {
            return IsRepliesEnabled
                ? (ToEmailModel.IsValid && FromEmailModel.IsValid) 
                : ToEmailModel.IsValid;
        }

        void ExecuteDoneCommand()
        {
            Session.RecordEvent("SendJournalEmail.Done");

            // From here on, every edit to either address updates the error message at once.
            _isFirst = false;
            Recalculate();

            if (!CanExecuteDoneCommand())
                return;

            // The form is saved to settings before sending starts, so the values are kept whatever
            // the send outcome.
            UserSettings.EmailAddress = ToEmailModel.Email;
            UserSettings.IsRepliesEnabled = IsRepliesEnabled;
            UserSettings.FromEmail = FromEmailModel.Email;
            UserSettings.FromName = FromName;
            Storage.SaveUserSettings();

            // The callback passed here returns to the root page.
            LongActionCoordinator.SendEmail(this, ToEmailModel.Email, date1, date2, 
                () => { CoreMethods.PopToRoot(true); });
        }
    }
}
