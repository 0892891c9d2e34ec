/*
 * Thin view over a reminder record: the caption is its time as UI text, and the enabled flag reads
 * and writes its Checked value directly.
 */
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;

namespace FoodJournal.Models
{
    public class ReminderModel
    {
        public readonly ReminderData Reminder;

        public ReminderModel(ReminderData reminder)
        {
            Reminder = reminder;
        }

        public string Caption => Reminder.Time.ToUIString();
        public bool IsEnabled
        {
            get => Reminder.Checked;
            set => Reminder.Checked = value;
        }
    }
}
