/*
 * Code-behind for a cell with no logic of its own beyond loading its compiled XAML layout.
 */
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectableWeekCell
    {
        public SelectableWeekCell()
        {
            InitializeComponent();
        }
    }
}
