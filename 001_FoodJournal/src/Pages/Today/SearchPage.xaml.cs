/*
 * Code-behind for the search page; it only loads the page's XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Today
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : ContentPage
    {
        public SearchPage()
        {
            InitializeComponent();
        }
    }
}
