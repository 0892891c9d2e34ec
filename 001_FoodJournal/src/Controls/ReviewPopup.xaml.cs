/*
 * Code-behind of a XAML popup view. The constructor builds the compiled layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewPopup : ContentView
    {
        public ReviewPopup()
        {
            InitializeComponent();
        }
    }
}
