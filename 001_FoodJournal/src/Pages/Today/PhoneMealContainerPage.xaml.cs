/*
 * Code-behind for the phone meal page, which loads its XAML and passes tab taps to the bound page
 * model's current header.
 */
using FoodJournal.Models;
using FoodJournal.PageModels.Today;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Today
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneMealContainerPage : ContentPage
    {
        public PhoneMealContainerPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the current header's SelectPeriodCommand with the tapped tab; nothing happens when
        /// the binding context is not a MealCollectionPageModel or there is no current header.
        /// </summary>
        void Tab_Clicked(object sender, MealTabItemModel tab)
        {
            (BindingContext as MealCollectionPageModel)?.CurrentHeader?.SelectPeriodCommand.Execute(tab);
        }
    }
}
