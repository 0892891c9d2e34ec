/*
 * Code-behind for a reusable view whose layout comes entirely from its build-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReminderPopup : ContentView
    {
        public ReminderPopup()
        {
            // Builds the controls declared in the XAML markup.
            InitializeComponent();
        }
    }
}
