/*
 * Provides a ViewCell whose layout comes from compiled XAML and gets a bottom separator on
 * construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FoodJournal.Helpers;

namespace FoodJournal.Controls.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntryCellWorkout : ViewCell
    {
        public EntryCellWorkout()
        {
            InitializeComponent();
            // Runs after InitializeComponent, once the XAML-defined content exists.
            ViewCellExtension.AddBottomSeparator(this);
        }
    }
}
