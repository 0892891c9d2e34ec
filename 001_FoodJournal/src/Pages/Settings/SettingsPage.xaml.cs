/*
 * Settings screen that can refresh its bindings and sends a navigate-home message on back press.
 */
using Xamarin.Forms;

namespace FoodJournal.Pages.Settings {

    public partial class SettingsPage : ContentPage {
        public SettingsPage() {
            InitializeComponent();
        }

        public void Rebind() {
            object temp = BindingContext;
            // Clearing first makes bindings re-evaluate, since reassigning the same object alone
            // would not register as a change.
            BindingContext = null;
            BindingContext = temp;
        }

        protected override bool OnBackButtonPressed() {
            FoodJournal.Messages.NavigationMessage.Send(FoodJournal.Messages.NavigationMessage.Message.NavigateHome, null);
            // True marks the press handled, so the platform's default back navigation is skipped.
            return true;
        }
    }
}
