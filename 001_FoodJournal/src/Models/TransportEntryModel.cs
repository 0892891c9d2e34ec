using FoodJournal.Framework.Models;

namespace FoodJournal.Models
{
    /// <summary>
    /// What a food item or workout editor opens: the entry or workout, whether it is new, and
    /// whether the entry belongs to a meal (otherwise it is a recipe ingredient).
    /// </summary>
    public class TransportEntryModel
    {
        public TransportEntryModel(Entry entry, bool isNewEntry = false, bool isMealEntry = true)
        {
            Entry = entry;
            IsNewEntry = isNewEntry;
            IsMealEntry = isMealEntry;
        }

        public TransportEntryModel(Workout workout, bool isNewEntry = false)
        {
            Workout = workout;
            IsNewEntry = isNewEntry;
        }

        public Entry Entry { get; }
        public Workout Workout { get; }
        public bool IsNewEntry { get; }
        public bool IsMealEntry { get; }
    }
}
