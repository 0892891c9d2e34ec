/*
 * Recipe list page whose back button sends a navigate-home message instead of popping the page.
 */
using FoodJournal.Messages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Recipes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecipeListPage : ContentPage
    {
        public RecipeListPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            NavigationMessage.Send(NavigationMessage.Message.NavigateHome);

            // Returning true marks the press handled, so the default back navigation does not also
            // run.
            return true;
        }
    }
}
