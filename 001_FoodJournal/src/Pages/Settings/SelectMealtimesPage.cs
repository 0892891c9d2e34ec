/*
 * A settings page for picking meals with multiple selection; BaseMultipleSelectPage supplies the
 * selection behaviour, and the constructor only sets a localized title.
 */
using FoodJournal.Pages.Base;
using FoodJournal.Resources;
using Xamarin.Forms;

namespace FoodJournal.Pages.Settings
{
    public class SelectMealtimesPage : BaseMultipleSelectPage
    {
        public SelectMealtimesPage()
        {
            this.Title = AppResources.ChooseMeals;
        }
    }
}
