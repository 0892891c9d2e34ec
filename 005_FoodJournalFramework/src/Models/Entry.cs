using System;
using System.Linq;
using FoodJournal.Framework.Enums;

namespace FoodJournal.Framework.Models
{
    /// <summary>
    /// One journal line of a meal, or one ingredient of a recipe: a food item with the chosen amount times a scale.
    /// </summary>
    public class Entry
    {
        public DateTime Date { get; set; }
        public Period Period { get; set; }
        public string Text { get; set; }
        public FoodItem Item { get; set; }
        public string Image { get; set; }
        public string Picture { get; set; }
        public string SpeechTag { get; set; }

        /// <summary>
        /// Storage text of the chosen amount; the scale is NaN when not stored and then counts as 1.
        /// </summary>
        public string AmountSelectedDB { get; set; }
        public float AmountScaleDB { get; set; } = float.NaN;

        public Entry(string text)
        {
            Text = text;
        }

        public Entry(DateTime date, Period period, string text) : this(text)
        {
            Date = date;
            Period = period;
        }

        public Entry(DateTime date, Period period, FoodItem item) : this(date, period, item.Text)
        {
            Item = item;
            Image = item.Image;
            SetAmountAndScale(item.NewEntryAmount, 1);
        }

        public Amount TotalAmount
        {
            get
            {
                Amount selected = AmountSelectedDB;
                if (!selected.IsValid && Item != null)
                    selected = Item.NewEntryAmount;
                return float.IsNaN(AmountScaleDB) ? selected : selected * AmountScaleDB;
            }
        }

        public float? TotalWeight => Item?.ServingSizes.GetWeight(TotalAmount);

        public string EntryText => string.Format("{0}, {1}", Text, TotalAmount);

        public bool SetAmountAndScale(Amount amount, float scale)
        {
            var storage = amount.ToStorageString();
            if (storage == AmountSelectedDB && scale == AmountScaleDB)
                return false;
            AmountSelectedDB = storage;
            AmountScaleDB = scale;
            return true;
        }

        public float? GetPropertyValue(NutritionPoint point) => Item?.Nutrition.GetValue(point, TotalWeight);

        /// <summary>
        /// For a recipe, sets its weight to the sum of its ingredients' weights.
        /// </summary>
        public void CalculateWeight()
        {
            if (Item is Recipe recipe && recipe.Ingredients.Count > 0)
                recipe.Gram = recipe.Ingredients.Sum(i => i.TotalWeight ?? 0);
        }
    }
}
