/*
 * Code-behind for the reminders onboarding view; it only loads its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Reminders : ContentView
    {
        public Reminders()
        {
            InitializeComponent();
        }
    }
}
