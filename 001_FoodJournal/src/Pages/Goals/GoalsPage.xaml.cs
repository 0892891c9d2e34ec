/*
 * Page that loads its XAML layout, logs itself for boot timing, and turns the back button into a
 * request to navigate home.
 */
using Xamarin.Forms;

namespace FoodJournal.Pages.Goals
{
    public partial class GoalsPage : ContentPage
	{
        public GoalsPage ()
		{
			InitializeComponent ();
			FoodJournal.Framework.Performance.BootPerformanceLog.RecordClass(this);
		}

        protected override bool OnBackButtonPressed()
        {
            Messages.NavigationMessage.Send(Messages.NavigationMessage.Message.NavigateHome, null);
            // Returning true marks the press as handled, so the default back navigation does not
            // also run.
            return true;
        }
    }
}
