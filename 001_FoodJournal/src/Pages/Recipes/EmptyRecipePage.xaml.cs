/*
 * Page with no logic of its own; its content comes entirely from build-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Recipes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmptyRecipePage : Xamarin.Forms.ContentPage
    {
        public EmptyRecipePage()
        {
            // Builds the XAML-defined content, without which the page shows nothing.
            InitializeComponent();
        }
    }
}
