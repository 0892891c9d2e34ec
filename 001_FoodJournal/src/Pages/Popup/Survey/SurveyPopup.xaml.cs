/*
 * Code-behind for the survey popup view; it only loads the view's XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Popup.Survey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyPopup : ContentView
    {
        public SurveyPopup()
        {
            InitializeComponent();
        }
    }
}
