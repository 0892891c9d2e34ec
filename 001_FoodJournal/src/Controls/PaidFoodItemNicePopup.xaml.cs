/*
 * Xamarin.Forms content view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaidFoodItemNicePopup : ContentView
    {
        public PaidFoodItemNicePopup()
        {
            // Builds the XAML-defined children; without this call the view stays empty.
            InitializeComponent();
        }
    }   
}
