/*
 * Backs a popup that asks the user to review the app. It shows resource text and, before closing,
 * reports Ok as true and Cancel as false through DialogClosing.
 */
using System;
using System.Windows.Input;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.Extensions;
using FoodJournal.Resources;

namespace FoodJournal.PageModels
{
    public class ReviewPageModel : BasePageModel
    {

        public string Title => AppResources.ReviewTitle;

        public string Message => AppResources.ReviewBody;

        public ICommand OkCommand => new SafeCommand(() => { Session.RecordEvent("Review.Ok"); ExecuteCloseDialog(true); } );

        public ICommand CancelCommand => new SafeCommand(() => { Session.RecordEvent("Review.Cancel"); ExecuteCloseDialog(false); } );

        public event EventHandler<bool> DialogClosing;


        public ReviewPageModel()
        {
        }

        private void ExecuteCloseDialog(bool Success)
        {
            // The handler runs before the popup is closed.
            DialogClosing(this, Success);
            CoreMethods.ClosePopup();
        }
    }
}
