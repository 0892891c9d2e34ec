using FoodJournal.Messages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FoodJournal.Controls.Graph.Views;

namespace FoodJournal.Pages.Report
{
    public partial class ReportPage : Xamarin.Forms.ContentPage
    {
        public ReportPage ()
        {
			InitializeComponent ();
		}

        protected override bool OnBackButtonPressed()
        {
            NavigationMessage.Send(NavigationMessage.Message.BackClicked);
            // Returning true cancels the platform's own pop, so back navigation is left to whoever
            // handles BackClicked.
            return true;
        }
	}
}
