using FoodJournal.Framework.Models;

namespace FoodJournal.Models
{
    /// <summary>
    /// A recipe ingredient row. Scale multiplies the shown amount for the portion of the recipe
    /// eaten; 0 means that portion is unknown and the recipe's own amount is shown.
    /// </summary>
    public class IngredientModel : BaseModel
    {
        float scale;

        public IngredientModel(Entry entry, float scale = 1)
        {
            Entry = entry;
            this.scale = scale;
        }

        public Entry Entry { get; }
        public string Caption => Entry.Text;
        public string Amount => (scale > 0 ? Entry.TotalAmount * scale : Entry.TotalAmount).ToString();

        public float Scale
        {
            set
            {
                if (scale == value) return;
                scale = value;
                OnPropertyChanged(nameof(Amount));
            }
        }

        public void Refresh()
        {
            OnPropertyChanged(nameof(Caption));
            OnPropertyChanged(nameof(Amount));
        }
    }
}
