using FoodJournal.Framework.Enums;
using FoodJournal.Helpers;

namespace FoodJournal.Models
{
    /// <summary>
    /// One meal tab of the day header; a bold caption marks a meal that has entries.
    /// </summary>
    public class MealTabItemModel : SelectableItemModel
    {
        bool isBolded;

        public MealTabItemModel(Period period, bool isBolded, bool isSelected)
            : base(null, period.GetLocalizedText(), isSelected)
        {
            Period = period;
            this.isBolded = isBolded;
        }

        public Period Period { get; }

        public bool IsBolded
        {
            get => isBolded;
            set
            {
                if (isBolded == value) return;
                isBolded = value;
                OnPropertyChanged(nameof(IsBolded));
            }
        }
    }
}
