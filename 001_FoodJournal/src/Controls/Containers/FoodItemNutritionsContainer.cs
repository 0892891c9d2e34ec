/*
 * Nutrition rows whose cell kind follows ReadOnly. The callback swaps CellType between read-only
 * and editable cells, and because setting CellType rebuilds, every row is recreated as the new
 * kind.
 */
using FoodJournal.Controls.Cells;
using Xamarin.Forms;

namespace FoodJournal.Controls.Containers
{
    /// <summary>
    /// Lists nutrition rows, editable or, with ReadOnly, read-only.
    /// </summary>
    public class FoodItemNutritionsContainer : ItemsContainer
    {
        public static readonly BindableProperty ReadOnlyProperty = BindableProperty.Create(nameof(ReadOnly), typeof(bool), typeof(FoodItemNutritionsContainer), false,
            propertyChanged: (bindable, oldValue, newValue) => ((FoodItemNutritionsContainer)bindable).CellType = (bool)newValue ? typeof(FoodItemReadOnlyNutritionCell) : typeof(FoodItemNutritionCell));

        public bool ReadOnly
        {
            get => (bool)GetValue(ReadOnlyProperty);
            set => SetValue(ReadOnlyProperty, value);
        }

        public FoodItemNutritionsContainer()
        {
            // Matches ReadOnly's false default, since the callback runs only on a change.
            CellType = typeof(FoodItemNutritionCell);
        }
    }
}
