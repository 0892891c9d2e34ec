/*
 * Starts the app with and without completed onboarding and checks which page comes first and the
 * menu order.
 */
using System.Linq;
using FoodJournal.Host;
using FoodJournal.PageModels;
using FoodJournal.PageModels.Today;
using FoodJournal.Pages;
using Xunit;

namespace FoodJournal.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartShowsTheWelcomePage()
        {
            using (var app = new TestApp(onboarded: false))
            {
                app.PageModel<WelcomePageModel>();
                Assert.IsType<WelcomePage>(app.CurrentPage);
            }
        }

        [Fact]
        public void StartAfterOnboardingShowsTodayWithTheFullMenu()
        {
            using (var app = new TestApp())
            {
                app.PageModel<PhoneMealContainerPageModel>();
                // This order fixes the indices other tests pass to OpenMenu: 0 Today, 5 Recipes, 7
                // Settings.
                Assert.Equal(new[] { "Today", "Exercise", "Weight", "Journal", "Report", "Recipes", "Goals", "Settings", "About" },
                    AppNavigation.AllMenuItems.Select(m => m.Caption));
            }
        }
    }
}
