/*
 * Code-behind for a content view whose layout comes from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Summary : ContentView
    {
        public Summary()
        {
            // Creates the controls declared in the XAML markup.
            InitializeComponent();
        }
    }
}
