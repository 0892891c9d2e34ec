/*
 * Code-behind for the meal list page; it only loads the page's XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Today
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MealListPage : ContentPage
    {
        public MealListPage()
        {
            InitializeComponent();
        }
    }
}
