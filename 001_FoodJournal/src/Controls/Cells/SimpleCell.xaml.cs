/*
 * Code-behind for a StackLayout cell whose content is declared in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimpleCell : StackLayout
    {
        public SimpleCell()
        {
            // Builds the XAML-declared children; without this call the layout stays empty.
            InitializeComponent();
        }
    }
}
