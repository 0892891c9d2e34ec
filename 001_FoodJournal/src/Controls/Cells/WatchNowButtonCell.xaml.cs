/*
 * Code-behind for a view whose content is declared in XAML that is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls.Cells
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class WatchNowButtonCell : ContentView
    {
        public WatchNowButtonCell()
        {
            // Builds the elements declared in the XAML; without this call the view stays empty.
            InitializeComponent ();
        }
    }
}
