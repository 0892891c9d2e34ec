/*
 * A settings page for choosing one nutrition item; BaseSelectSingleItemPage supplies the selection
 * behaviour, and the constructor only sets a localized title.
 */
using FoodJournal.Pages.Base;
using FoodJournal.Resources;
using Xamarin.Forms;

namespace FoodJournal.Pages.Settings
{
    public class SelectNutritionsPage : BaseSelectSingleItemPage
    {
        public SelectNutritionsPage()
        {
            this.Title = AppResources.ChooseNutrition;
        }
    }
}
