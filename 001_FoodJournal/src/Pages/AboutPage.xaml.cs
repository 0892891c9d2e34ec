/*
 * About page whose back button sends a navigate-home message instead of popping the page.
 */
using Xamarin.Forms;

namespace FoodJournal.Pages
{
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
            Framework.Performance.BootPerformanceLog.RecordClass(this);
        }

        protected override bool OnBackButtonPressed()
        {
            Messages.NavigationMessage.Send(Messages.NavigationMessage.Message.NavigateHome, null);

            // Returning true marks the press as handled, which suppresses the default back
            // navigation.
            return true;
        }
    }
}
