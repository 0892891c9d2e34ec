/*
 * Tests of locked content and purchases. A server variation locks search results, and the tests
 * pick a locked result under each lock response. They then check the popups, purchase attempts, ad
 * path and restore that follow. Progress is read from today's milestone log in the repository. The
 * test store cancels the purchases started here, so the user becomes premium only through owned
 * products the tests add. Store changes are undone in finally blocks.
 */
using System;
using System.Linq;
using FoodJournal.BL.Monetization;
using FoodJournal.BL.Store;
using FoodJournal.BL.UserInteraction;
using FoodJournal.Controls.Modal;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Models;
using FoodJournal.Host;
using FoodJournal.Models;
using FoodJournal.PageModels;
using FoodJournal.PageModels.Today;
using FoodJournal.Framework.Enums;
using Xamarin.Forms;
using Xunit;

namespace FoodJournal.Tests
{
    public class PremiumTests
    {
        /// <summary>
        /// The model of the popup shown over the page on screen, or null.
        /// </summary>
        static object Popup(TestApp app)
        {
            // The popup lives either in the page's own Grid content or in the PopupGrid of a
            // MasterDetailNavigationContainer main page.
            var grid = ((ContentPage)app.CurrentPage).Content as Grid ?? (app.App.MainPage as MasterDetailNavigationContainer)?.PopupGrid;
            var holder = grid?.Children.OfType<ModalHolder>().LastOrDefault();
            // The last ModalHolder is the topmost popup, and the last child of its ContentGrid
            // carries that popup's model.
            return ((Grid)holder?.FindByName("ContentGrid"))?.Children.Last().BindingContext;
        }

        /// <summary>
        /// Each milestone is written as its name and first argument, such as "Purchase cancelled
        /// False".
        /// </summary>
        internal static string[] Milestones() => IOCContainer.Resolve<IDataRepository>().LoadStats(DateTime.Today).Milestones.Select(m => $"{m.Milestone} {m.Argument1}").ToArray();

        /// <summary>
        /// Search on Today's lunch, with a pattern locking results with lock ids 0-8, after the server's settings (fetched
        /// once a process) have applied the day's levels again.
        /// </summary>
        static (SearchPageModel, MealViewModel) OpenSearch(TestApp app)
        {
            // Waits up to 1 for the server settings, so that they do not later replace the
            // variation set below.
            TestApp.RunUntil(() => TestApp.Storage.AppStats.ServerSettingsID != null, 1);
            TestApp.Storage.AppStats.Variations = "1,1,Test|LockedBottom=9";
            VariationService.Instance.ApplyVariation();
            var meal = TodayTests.SelectedMeal(TodayTests.ShowMeal(app, Period.Lunch));
            var search = TodayTests.OpenSearch(app, meal);
            search.SearchText = "a";
            // Searching "a" until some result is locked confirms that the locking pattern took
            // effect.
            Assert.True(TestApp.RunUntil(() => search.SearchItems?.Any(i => i.IsLocked) == true));
            return (search, meal);
        }

        static SelectableFoodItemModel PickLocked(SearchPageModel search, int lockResponse)
        {
            // The lock response is set before the pick, since selecting a locked item acts on it.
            TestApp.Storage.AppStats.CurrentLockResponse = lockResponse;
            var locked = search.SearchItems.First(i => i.IsLocked);
            search.SearchItemSelectedCommand.Execute(locked);
            return locked;
        }

        [Fact]
        public void LockedSearchResultGetsTheDaysLockResponse()
        {
            using (var app = new TestApp())
            {
                var (search, meal) = OpenSearch(app);
                // The purchase response starts a purchase that the store cancels, leaving the user
                // unpaid on the search page.
                PickLocked(search, LockResponse.Purchase);
                Assert.True(TestApp.RunUntil(() => Milestones().Contains("Purchase cancelled False")));
                Assert.IsType<SearchPageModel>(app.CurrentPage.BindingContext);
                Assert.False(TestApp.Storage.AppStats.IsPaid);

                // Resets LastShown to DateTime.MinValue; the test then expects no "Interstitial
                // Suppressed True" milestone.
                InterstitialAdsService.LastShown = DateTime.MinValue;
                var locked = PickLocked(search, LockResponse.ViewAd);
                app.PageModel<PhoneMealContainerPageModel>();
                // The ad response still adds the locked food to the lunch.
                Assert.True(TestApp.RunUntil(() => meal.OfType<EntryModelFoodItem>().Any(r => r.Caption == locked.Caption)));
                Assert.DoesNotContain("Interstitial Suppressed True", Milestones());

                (search, meal) = OpenSearch(app);
                PickLocked(search, LockResponse.Info);
                // The info response leads to the About page and adds nothing, so the lunch keeps
                // only the food added through the ad.
                app.PageModel<AboutPageModel>();
                Assert.Single(meal.OfType<EntryModelFoodItem>());
            }
        }

        [Fact]
        public void PricePopupsShowFallbackPricesAndTheStoreRefusesBuyAndRestore()
        {
            using (var app = new TestApp())
            {
                var (search, _) = OpenSearch(app);
                // A discount of 1 puts the popup into its sale state with a from-price.
                TestApp.Storage.AppStats.CurrentDiscount = 1;
                PickLocked(search, LockResponse.Purchase);
                var buy = Assert.IsType<BuyNowPageModel>(Popup(app));
                // Only the first buy option is shown.
                Assert.Equal(("$7.99 per quarter", "$9.99", true, false), (buy.Price1, buy.FromPrice1, buy.IsSale, buy.ShowBuy2));
                buy.Buy1Command.Execute(null);
                Assert.True(TestApp.RunUntil(() => Milestones().Contains("Purchase cancelled False")));
                // Buy1 started subscription_q8 before the cancellation was logged.
                Assert.Contains("Starting purchase subscription_q8", Milestones());
                buy.RestoreCommand.Execute(null);
                TestApp.Run(0.5);
                // Restoring with nothing owned leaves the user free and the popup open.
                Assert.False(TestApp.Storage.AppStats.IsPremium);
                Assert.Same(buy, Popup(app));
                buy.CancelCommand.Execute(null);
                Assert.Null(Popup(app));

                try
                {
                    // With a different price string, picking a locked result shows the paid-item
                    // popup instead of BuyNow.
                    JournalTests.NewStore("q10;q10;q10;_f7;;w");
                    PickLocked(search, LockResponse.Purchase);
                    var paid = Assert.IsType<PaidFoodItemPopupPageModel>(Popup(app));
                    // The popup's price, fine print and sale price come from the rebuilt store.
                    Assert.Equal(("62¢", "$7.99 per quarter", "78¢", true), (paid.Price, paid.PriceFinePrint, paid.SaleFromPrice, paid.IsSale));
                    paid.SubscribeCommand.Execute(null);
                    // Subscribing here starts a different sku, subscription_q8_f7.
                    Assert.True(TestApp.RunUntil(() => Milestones().Contains("Starting purchase subscription_q8_f7")));
                    paid.CancelCommand.Execute(null);
                    Assert.Null(Popup(app));
                    Assert.False(TestApp.Storage.AppStats.IsPaid);
                }
                finally
                {
                    JournalTests.NewStore(null);
                }
            }
        }

        [Fact]
        public void PurchaseSetByTheTestIsRestoredAndLiftsTheLocks()
        {
            using (var app = new TestApp())
            {
                var (search, _) = OpenSearch(app);
                // Picks the new-item result for "Soup", which opens its food item page.
                search.SearchItemSelectedCommand.Execute(TodayTests.Find(search, "Soup", "Soup (new item)"));
                var item = app.PageModel<FoodItemPageModel>();
                var locked = item.FoodItemNutritionsList.Where(r => r.IsLocked).ToList();
                // On this new item only saturated fat and dietary fiber are locked.
                Assert.Equal(new[] { NutritionPoint.SaturatedFat, NutritionPoint.DietaryFiber }, locked.Select(r => r.Property));
                TestApp.Run(0.6);
                TestApp.Storage.AppStats.CurrentDiscount = 1;
                // Tapping a locked nutrient opens the BuyNow popup.
                locked[0].LockedItemTappedCommand(locked[0]);
                var buy = Assert.IsType<BuyNowPageModel>(Popup(app));
                TestApp.Run(0.6);
                try
                {
                    StoreService.Owned.Add(new StoreProduct(StoreInfo.Instance.Product1, "$9.99", "Purchased", true, "order-1"));
                    FormsPlatform.Alerts.Clear();
                    buy.RestoreCommand.Execute(null);
                    // Restoring with an owned product makes the user premium immediately, before
                    // any waiting.
                    Assert.True(TestApp.Storage.AppStats.IsPremium);
                    Assert.Null(Popup(app));
                    // Premium clears every locked id and resets the lock response, interstitial
                    // level and banner level to zero.
                    Assert.Empty(StaticSettings.LockedIDs);
                    Assert.Equal((0, 0, 0), (TestApp.Storage.AppStats.CurrentLockResponse, TestApp.Storage.AppStats.CurrentInterstitialLevel, TestApp.Storage.AppStats.CurrentBannerLevel));
                    // The thanks alert arrives later, hence the wait.
                    Assert.True(TestApp.RunUntil(() => FormsPlatform.Alerts.Count == 1));
                    Assert.Equal(Resources.AppResources.subscription_thanks, FormsPlatform.Alerts[0].Message);
                    Assert.DoesNotContain(item.FoodItemNutritionsList, r => r.IsLocked);
                    // The open search results refresh without locks and show more than three
                    // items.
                    Assert.True(TestApp.RunUntil(() => search.SearchItems.Count > 3 && !search.SearchItems.Any(i => i.IsLocked)));
                }
                finally
                {
                    StoreService.Owned.Clear();
                }
            }
        }
    }
}
