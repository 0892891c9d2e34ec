/*
 * The weight page's code-behind loads its XAML layout and sends back-button presses to the home
 * screen.
 */
using Xamarin.Forms;

namespace FoodJournal.Pages.Weight
{
    public partial class WeightPage : ContentPage
    {
        public WeightPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            Messages.NavigationMessage.Send(Messages.NavigationMessage.Message.NavigateHome, null);

            // Returning true marks the back press as handled, which stops the default page pop so
            // that the NavigateHome message decides where the user goes.
            return true;
        }
    }
}
