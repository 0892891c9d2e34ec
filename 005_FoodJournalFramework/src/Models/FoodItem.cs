/*
 * A named food with serving sizes, nutrition and the amount last logged. NewEntryAmount picks the
 * amount to prefill: the last valid amount, else the first serving size if valid, else
 * DefaultAmount, which subclasses may override.
 */
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Utils;

namespace FoodJournal.Framework.Models
{
    public class FoodItem
    {
        public string SourceID;
        public string Text { set; get; }
        public ServingSizeCollection ServingSizes = new ServingSizeCollection();
        public NutritionInfo Nutrition = new NutritionInfo();
        public Amount LastAmount;
        public string Image;

        public FoodItem(string Text)
        {
            // Surrounding whitespace is trimmed, and null becomes an empty string.
            this.Text = Text?.Trim() ?? "";
        }

        public virtual Amount DefaultAmount => Amount.DefaultAmount;

        public Amount NewEntryAmount
        {
            get
            {
                if (LastAmount.IsValid)
                    return LastAmount;
                else if (ServingSizes.FirstAmount.IsValid)
                    return ServingSizes.FirstAmount;

                return DefaultAmount;
            }
        }
    }
}
