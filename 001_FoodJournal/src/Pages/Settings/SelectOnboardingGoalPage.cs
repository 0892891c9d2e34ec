/*
 * An onboarding page for choosing a single personal goal; BaseSelectSingleItemPage supplies the
 * selection behaviour, and the constructor only sets a localized title.
 */
using FoodJournal.Pages.Base;
using FoodJournal.Resources;
using Xamarin.Forms;
namespace FoodJournal.Pages.Settings
{
    public class SelectOnboardingGoalPage : BaseSelectSingleItemPage
    {
        public SelectOnboardingGoalPage()
        {
            this.Title = AppResources.Goal_PersonalGoal;
        }
    }
}
