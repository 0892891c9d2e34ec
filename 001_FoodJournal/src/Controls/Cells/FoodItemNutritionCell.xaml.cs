/*
 * Code-behind for a Xamarin.Forms cell whose content is declared in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FoodJournal.Framework.AttachedProperties;

namespace FoodJournal.Controls.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FoodItemNutritionCell : Cell
    {
        public FoodItemNutritionCell()
        {
            // Loads the compiled XAML content into this cell.
            InitializeComponent();
        }
    }
}
