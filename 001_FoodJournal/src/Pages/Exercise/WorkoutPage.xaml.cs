using FoodJournal.PageModels.Exercise;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Exercise
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkoutPage : ContentPage
    {
        public WorkoutPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Going back saves an existing workout, and the page model then closes the page itself; a
        /// new workout is dropped and the page goes back as usual.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            var model = BindingContext as WorkoutPageModel;
            model?.OnBackButtonPressed();
            return (model != null && !model.IsNewEntryMode) || base.OnBackButtonPressed();
        }
    }
}
