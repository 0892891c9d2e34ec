/*
 * Backs a popup for choosing a reminder time. Save and Cancel both close it, and DialogClosing
 * reports whether the choice should be kept.
 */
using System;
using System.Windows.Input;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.Extensions;

namespace FoodJournal.PageModels
{
    public class ReminderPageModel : BasePageModel
    {
        TimeSpan reminderTime;
        public TimeSpan ReminderTime
        {
            get => reminderTime;
            set
            {
                if (TimeSpan.Equals(reminderTime, value))
                    return;
                reminderTime = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Save passes true and Cancel passes false; a handler can read ReminderTime from this
        /// model when the flag is true.
        /// </summary>
        public ICommand SaveCommand => new SafeCommand(() => { Session.RecordEvent("Reminder.Save"); ExecuteCloseDialog(true); } );

        public ICommand CancelCommand => new SafeCommand(() => { Session.RecordEvent("Reminder.Cancel"); ExecuteCloseDialog(false); } );

        public event EventHandler<bool> DialogClosing;


        public ReminderPageModel(TimeSpan ReminderTime)
        {
            this.ReminderTime = ReminderTime;
        }

        private void ExecuteCloseDialog(bool Success)
        {
            // Listeners are notified before the popup is closed.
            DialogClosing(this, Success);
            CoreMethods.ClosePopup();
        }
    }
}
