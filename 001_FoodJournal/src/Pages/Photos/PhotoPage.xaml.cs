using FoodJournal.Behaviors;
using FoodJournal.Helpers;
using FoodJournal.PageModels.Photos;
using FreshMvvm;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Photos
{
    public partial class PhotoPage : ContentPage
    {
        public PhotoPage()
        {
            // Loads the XAML toolbar and image; their bindings resolve against BindingContext.
            InitializeComponent();
        }

        /// <summary>
        /// Going back hands the photo shown (a new one once taken) back to the calling page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            var model = BindingContext as PhotoPageModel;
            model?.ExecuteDoneCommand();
            return model != null || base.OnBackButtonPressed();
        }
    }
}
