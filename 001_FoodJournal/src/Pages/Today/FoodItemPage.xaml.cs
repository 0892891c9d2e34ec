using FoodJournal.PageModels.Today;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Today
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FoodItemPage : ContentPage
    {
        public FoodItemPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Going back saves an existing item, and the page model then closes the page itself; a new
        /// item is dropped and the page goes back as usual.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            var model = BindingContext as FoodItemPageModel;
            model?.OnBackButtonPressed();
            return (model != null && !model.IsNewItemMode) || base.OnBackButtonPressed();
        }
    }
}
