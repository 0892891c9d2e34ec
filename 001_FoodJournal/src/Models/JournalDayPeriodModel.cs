/*
 * Holds one period of a journal day, with its time, note, total amount, entry list and lock flag,
 * and each setter raises a change notification only when the value actually differs.
 */
using System.Collections.Generic;
using FoodJournal.Framework.Enums;
using FoodJournal.Helpers;

namespace FoodJournal.Models
{
    public class JournalDayPeriodModel : BaseModel
    {
        Period period;
        public Period Period
        {
            get => period;
            set
            {
                if (period == value)
                    return;

                period = value;

                // PeriodText is computed from Period through LocalizationUtils, so it has no
                // setter of its own and is announced here whenever Period changes.
                OnPropertyChanged(nameof(PeriodText));
                OnPropertyChanged(nameof(Period));
            }
        }

        public string PeriodText => LocalizationUtils.GetLocalizedText(Period);
        System.TimeSpan time;
        public System.TimeSpan Time
        {
            get => time;
            set
            {
                if (time.Equals(value))
                    return;

                time = value;
                OnPropertyChanged(nameof(Time));
            }
        }

        string note;
        public string Note
        {
            get => note;
            set
            {
                if ((note == value) || (string.Equals(note, value)))
                    return;

                note = value;
                OnPropertyChanged(nameof(Note));
            }
        }

        float? totalAmount;
        public float? TotalAmount
        {
            get => totalAmount;
            set
            {
                // Nullable.Equals treats two nulls as equal and null as different from 0, so
                // switching between null and 0 still notifies.
                if (System.Nullable.Equals(totalAmount, value))
                    return;

                totalAmount = value;
                OnPropertyChanged(nameof(TotalAmount));
            }
        }
        /// <summary>
        /// Starts as an empty list, not null. Adding to or removing from it in place raises
        /// nothing; only assigning a different list notifies.
        /// </summary>
        List<JournalDayPeriodEntryModel> entries = new List<JournalDayPeriodEntryModel>();
        public List<JournalDayPeriodEntryModel> Entries
        {
            get => entries;
            set
            {
                if (entries == value || Equals(entries, value))
                    return;

                entries = value;
                OnPropertyChanged(nameof(Entries));
            }
        }

        bool isLocked;
        public bool IsLocked
        {
            get => isLocked;
            set
            {
                if (isLocked == value)
                    return;

                isLocked = value;
                OnPropertyChanged(nameof(IsLocked));
            }
        }

    }
}
