/*
 * Loads the workout list page's compiled XAML and replaces back navigation with a request to go
 * home.
 */
using FoodJournal.Messages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Exercise
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkoutListPage : ContentPage
    {
        public WorkoutListPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            NavigationMessage.Send(NavigationMessage.Message.NavigateHome);
            // Returning true marks the press handled, so the default pop does not also run.
            return true;
        }
    }
}
