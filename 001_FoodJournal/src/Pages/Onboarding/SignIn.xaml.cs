/*
 * Content view built from XAML compiled at build time, with no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignIn : ContentView
    {
        public SignIn()
        {
            // Loads the XAML-declared layout into this view.
            InitializeComponent();
        }
    }
}
