using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using FoodJournal.Extensions;
using FoodJournal.Framework.Models;
using FoodJournal.Models;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FreshMvvm;

namespace FoodJournal.Pages.Popup.Survey
{
    /// <summary>
    /// Model of the survey popup. The survey view reports how deep the user is and which option is
    /// chosen; Back steps out one level, and closing hands the response to DialogDismissed, or null
    /// when no option was chosen.
    /// </summary>
    public class SurveyPageModel : BasePageModel
    {
        int selectedOptionCount;
        bool singleViewMode;

        public event EventHandler<SurveyResponse> DialogDismissed;

        public SurveyPageModel(IPageModelCoreMethods coreMethods, SurveyModel survey)
        {
            CoreMethods = coreMethods;
            Survey = survey;
            EmailModel.Email = AppStats.LoggedInEmail;
        }

        public SurveyModel Survey { get; }

        public string Title => Survey.Title;

        public ObservableCollection<SurveyAction> Actions { get; } = new ObservableCollection<SurveyAction>();

        public ValidateEmailModel EmailModel { get; } = new ValidateEmailModel();

        public string EditorText { get; set; }

        public SurveyOption SelectedOption { get; set; }

        public int SelectedOptionCount
        {
            get { return selectedOptionCount; }
            set
            {
                if (selectedOptionCount == value)
                    return;

                selectedOptionCount = value;
                RaisePropertyChanged(nameof(CanGoBack));
                RaisePropertyChanged(nameof(SelectedOptionCount));
            }
        }

        public bool SingleViewMode
        {
            get { return singleViewMode; }
            set
            {
                if (singleViewMode == value)
                    return;

                singleViewMode = value;
                RaisePropertyChanged(nameof(CanGoBack));
                RaisePropertyChanged(nameof(SingleViewMode));
            }
        }

        public bool CanGoBack => SelectedOptionCount > 0 || SingleViewMode;

        /// <summary>
        /// Leaves a focused text field first, otherwise one level of options.
        /// </summary>
        public ICommand BackCommand => new SafeCommand(() =>
        {
            if (SingleViewMode)
                SingleViewMode = false;
            else if (SelectedOptionCount > 0)
                SelectedOptionCount--;
        });

        public ICommand CloseDialogCommand => new SafeCommand(ExecuteCloseDialog);

        /// <summary>
        /// The popup closes before the response is handed on, so a popup opened by a survey action
        /// is not the one closed here.
        /// </summary>
        void ExecuteCloseDialog()
        {
            Session.RecordEvent("Survey.Close", SelectedOption?.Key);

            var response = SelectedOption == null ? null : new SurveyResponse
            {
                AppInstanceID = AppStats.AppInstanceID,
                Survey = Survey.Key.ToString(),
                ResponseKey = SelectedOption.Key,
                DetailedNotes = EditorText,
                Actions = Actions.Concat(new[] { SelectedOption.Action }).Distinct().ToList(),
                ProbableEmail = AppStats.LoggedInEmail,
                ContactEmail = EmailModel.Email,
                DaysSinceInstall = AppStats.GetDaysSinceInstall
            };

            CoreMethods.ClosePopup();
            DialogDismissed?.Invoke(this, response);
        }
    }
}
