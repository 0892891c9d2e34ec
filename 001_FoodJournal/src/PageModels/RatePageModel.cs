/*
 * Backs a rating popup whose close action works only once the user has picked a rating. It
 * notifies its owner through CloseDialogPressed before closing.
 */
using System;
using System.Windows.Input;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.Extensions;
using FoodJournal.Resources;

namespace FoodJournal.PageModels
{
    public class RatePageModel : BasePageModel
    {
        public string Title => string.Format(AppResources.feedback_Enjoying0, AppResources.AppTitle);

        /// <summary>
        /// 0 means no rating has been chosen. SubmitDisabled and SubmitEnabled are derived from it
        /// and are always opposite.
        /// </summary>
        int rating;
        public int Rating
        {
            get => rating;
            set
            {
                if (rating == value)
                    return;
                rating = value;
                RaisePropertyChanged(nameof(SubmitDisabled));
                RaisePropertyChanged(nameof(SubmitEnabled));
                RaisePropertyChanged(nameof(CloseDialogCommand));
                RaisePropertyChanged(nameof(Rating));
            }
        }

        public bool SubmitDisabled => Rating == 0;
        public bool SubmitEnabled => Rating != 0;

        public ICommand CloseDialogCommand => new SafeCommand(ExecuteCloseDialog);

        public event EventHandler CloseDialogPressed;


        public RatePageModel()
        {
        }

        private void ExecuteCloseDialog()
        {
            Session.RecordEvent("Rate.Close");
            // With no rating chosen the command does nothing. Otherwise listeners are notified
            // before the popup closes, so they can still read Rating.
            if (SubmitEnabled)
            {
                CloseDialogPressed(this, new EventArgs());
                CoreMethods.ClosePopup();
            }
        }
    }
}
