/*
 * Code-behind for a cell whose layout comes from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FoodJournal.Helpers;
using FoodJournal.Controls.Containers;

namespace FoodJournal.Controls.Cells
{
    public partial class PhotoStripCell : Cell
    {
        public PhotoStripCell()
        {
            // Builds the XAML-declared elements; without this call the cell has no content.
            InitializeComponent();
        }
    }
}
