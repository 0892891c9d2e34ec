/*
 * A Xamarin.Forms list cell whose content comes entirely from its paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls.Cells
{
    public partial class IngredientReadOnlyCell : Cell
    {
        public IngredientReadOnlyCell()
        {
            // Loads the XAML-declared layout.
            InitializeComponent();
        }
    }
}
