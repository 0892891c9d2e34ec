/*
 * Code-behind for another Xamarin.Forms cell, also declared in compiled XAML and built when
 * constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FoodItemReadOnlyNutritionCell : Cell
    {
        public FoodItemReadOnlyNutritionCell()
        {
            InitializeComponent();
        }
    }
}
