using FoodJournal.Messages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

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
            NavigationMessage.Send(NavigationMessage.Message.NavigateHome);
            // Returning true cancels the platform's own pop, so back navigation is left to whoever
            // handles NavigateHome.
            return true;
        }
	}
}
