/*
 * Code-behind for a Xamarin.Forms view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Today
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MealView : ContentView
    {
        public MealView()
        {
            // Builds the controls declared in the XAML.
            InitializeComponent();
        }
    }
}
