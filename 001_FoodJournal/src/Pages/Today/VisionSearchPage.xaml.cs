using FoodJournal.PageModels.Today;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Today
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisionSearchPage : ContentPage
    {
        public VisionSearchPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The page model asks for frames while it is enabled, which it turns on when the page
        /// appears, so leaving the page stops it.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (BindingContext is VisionSearchPageModel model)
                model.IsEnabled = false;
        }
    }
}
