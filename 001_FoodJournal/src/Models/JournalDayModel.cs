using System;
using System.Collections.Generic;
using System.Windows.Input;
using FoodJournal.Extensions;
using FoodJournal.Framework.Models;
using FoodJournal.Helpers;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Journal;

namespace FoodJournal.Models
{
    /// <summary>
    /// One day card of the journal, filled by JournalPageModel before it is shown.
    /// </summary>
    public class JournalDayModel : BaseModel
    {
        readonly JournalPageModel parent;
        bool isLocked;

        public JournalDayModel(JournalPageModel parent, NutritionPoint property, DateTime date)
        {
            this.parent = parent;
            Property = property;
            Date = date;
        }

        public DateTime Date { get; }
        public NutritionPoint Property { get; set; }
        public float? DayGoal { get; set; }
        public string AmountHeader { get; set; }
        public string AmountSubHeader { get; set; }
        public bool TotalAmountExceeded { get; set; }
        public List<JournalDayPeriodModel> JournalDayPeriodModels { get; set; }
        public bool HasLockedPeriod { get; set; }

        public bool IsLocked
        {
            get => isLocked;
            set
            {
                if (isLocked == value) return;
                isLocked = value;
                OnPropertyChanged(nameof(IsLocked));
            }
        }

        public string Day => LocalizationUtils.GetDateCaption(Date);
        public string ShortDate => Date.ToDateUIString();

        /// <summary>
        /// The arrow beside the remaining amount: up when the goal is exceeded, down when below it,
        /// none without a goal.
        /// </summary>
        public bool IsSymbolUpVisible => !string.IsNullOrEmpty(AmountSubHeader) && TotalAmountExceeded;
        public bool IsSymbolDownVisible => !string.IsNullOrEmpty(AmountSubHeader) && !TotalAmountExceeded;

        public ICommand SendMailCommand => new SafeCommand(() => parent.SendMail(Date));
    }

    /// <summary>
    /// One line of a journal period: an entry or workout with its amount.
    /// </summary>
    public class JournalDayPeriodEntryModel
    {
        public string Caption { get; set; }
        public string Amount { get; set; }
    }
}
