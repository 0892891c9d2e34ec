/*
 * Code-behind for a view whose layout comes entirely from its compiled XAML.
 */
using FoodJournal.Helpers;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignInPin : Xamarin.Forms.ContentView
    {
        public SignInPin()
        {
            // Builds the XAML-declared controls; named elements stay unset until this runs.
            InitializeComponent();
        }
    }
}
