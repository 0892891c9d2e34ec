/*
 * End-to-end tests of the journal page. They fill storage with entries, open the journal through
 * the menu, read the text of the rendered day cards and switch the chosen nutrient. They also send
 * a day's report, both as a premium user and, after a refused trial, as a free user in an unlocked
 * mode. Reports are checked as JSON files that the test server writes to its outbox folder. Owned
 * products and rebuilt StoreInfo are undone in finally blocks so that later tests start as free
 * users.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using FoodJournal.BL.Store;
using FoodJournal.Controls.Cells;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Host;
using FoodJournal.Messages;
using FoodJournal.PageModels.Journal;
using FoodJournal.PageModels.Today;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;
using Entry = FoodJournal.Framework.Models.Entry;

namespace FoodJournal.Tests
{
    public class JournalTests
    {
        /// <summary>
        /// Opens the meal container first and lets the app run before sending the menu message,
        /// then expects menu item 3 to land on the journal page model.
        /// </summary>
        internal static JournalPageModel OpenJournal(TestApp app)
        {
            app.PageModel<PhoneMealContainerPageModel>();
            TestApp.Run(0.6);
            NavigationMessage.Send(NavigationMessage.Message.SelectMenuItem, AppNavigation.AllMenuItems[3]);
            return app.PageModel<JournalPageModel>();
        }

        /// <summary>
        /// StoreInfo is built once per process from the AppStats of its first user; a test that needs other prices builds it
        /// again, off the main thread (as sync may), so open price popups hear of it only afterwards.
        /// </summary>
        internal static StoreInfo NewStore(string priceSkus)
        {
            TestApp.Storage.AppStats.PriceSkus = priceSkus;
            // Clearing the private static instance field by reflection forces StoreInfo.Instance
            // to be rebuilt from the PriceSkus just set.
            typeof(StoreInfo).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // Reading Instance on a separate thread and joining that thread means the rebuild has
            // finished before this method returns the store.
            var thread = new System.Threading.Thread(() => StoreInfo.Instance.ToString());
            thread.Start();
            thread.Join();
            return StoreInfo.Instance;
        }

        static void AddFood(DateTime date, Period period, string name, string nutrition)
        {
            // The food has no serving sizes, so its entry shows as 100 g, as the day-card lines
            // below expect.
            var food = new FoodItem(name);
            food.Nutrition.Read(nutrition);
            TestApp.Storage.AddEntry(new Entry(date, period, food));
        }

        /// <summary>
        /// Flattens each period layout of a day card into one string. Label texts in a row are
        /// joined by "=" and rows by spaces, giving for example "Lunch=52 Apple, 100 g=52".
        /// </summary>
        static string[] Lines(JournalDayCell cell) => ((StackLayout)cell.FindByName("PeriodsLayout")).Children.Cast<StackLayout>()
            .Select(period => string.Join(" ", period.Children.OfType<StackLayout>().Select(row => string.Join("=", row.Children.OfType<Label>().Select(l => l.Text))))).ToArray();

        /// <summary>
        /// Each file is one report the test server received.
        /// </summary>
        static string[] Outbox(TestApp app) => Directory.GetFiles(Path.Combine(app.Folder, "server", "outbox"));

        [Fact]
        public void DayCardsShowEachDaysMealsAndTotalsForTheChosenNutrientAndOpenTheDayOnToday()
        {
            using (var app = new TestApp())
            {
                var today = DateTime.Today;
                AddFood(today, Period.Lunch, "Apple", "EC52|PR1");
                AddFood(today, Period.Dinner, "Egg", "EC155|PR13");
                AddFood(today.AddDays(-1), Period.Breakfast, "Oats", "EC389|PR17");
                TestApp.Storage.AppStats.LastEmailDate = today.AddDays(-1);
                var journal = OpenJournal(app);
                // The list view is the second child of the journal page's grid; its TemplatedItems
                // give the rendered day cards.
                var list = (ListView)((Grid)((ContentPage)app.CurrentPage).Content).Children[1];
                // Only today is loaded when the journal opens.
                Assert.Equal(today, journal.JournalItems.Single().Date);

                // LoadMoreCommand with the last day loads the day before; loading finishes later,
                // hence the RunUntil on the count.
                journal.LoadMoreCommand.Execute(journal.JournalItems.Last());
                Assert.True(TestApp.RunUntil(() => journal.JournalItems.Count == 2));
                var cards = list.TemplatedItems.Select(c => (JournalDayCell)((ViewCell)c).View).ToList();
                Assert.Equal(new[] { "Breakfast=0", "Lunch=52 Apple, 100 g=52", "Dinner=155 Egg, 100 g=155", "Snack=0" }, Lines(cards[0]));
                Assert.Equal(new[] { "Breakfast=389 Oats, 100 g=389", "Lunch=0", "Dinner=0", "Snack=0" }, Lines(cards[1]));
                // Headers total the chosen nutrient, which is calories at first: 52 + 155 = 207
                // for today and 389 for yesterday.
                Assert.Equal(("207", "389"), (journal.JournalItems[0].AmountHeader, journal.JournalItems[1].AmountHeader));
                // Today's card is expected locked and yesterday's unlocked.
                Assert.Equal((true, false), (journal.JournalItems[0].IsLocked, journal.JournalItems[1].IsLocked));

                // Switching to protein keeps the same days in the same order and recomputes the
                // totals: 1 + 13 = 14 for today and 17 for yesterday.
                journal.SelectedNutritionChangedCommand.Execute("Protein");
                Assert.Equal(new[] { today, today.AddDays(-1) }, journal.JournalItems.Select(d => d.Date));
                Assert.Equal(("14", "17"), (journal.JournalItems[0].AmountHeader, journal.JournalItems[1].AmountHeader));
                // The cards are read again because their rows now show protein values.
                cards = list.TemplatedItems.Select(c => (JournalDayCell)((ViewCell)c).View).ToList();
                Assert.Equal("Dinner=13 Egg, 100 g=13", Lines(cards[0])[2]);

                // Children[2] is the Dinner row of yesterday's card, following the Breakfast,
                // Lunch, Dinner, Snack order checked above.
                var dinner = (StackLayout)((StackLayout)cards[1].FindByName("PeriodsLayout")).Children[2];
                var tap = (TapGestureRecognizer)dinner.GestureRecognizers.Single();
                TestApp.Run(0.6);
                tap.Command.Execute(tap.CommandParameter);
                var meals = app.PageModel<PhoneMealContainerPageModel>();
                // The tap opens the meal container on yesterday. Swiping becomes enabled once it
                // has settled on that day, and the position is expected on Dinner.
                Assert.True(TestApp.RunUntil(() => meals.SwipingEnabled && meals.PeriodViewModels[meals.Position].Date == today.AddDays(-1)));
                Assert.Equal(Period.Dinner, meals.PeriodViewModels[meals.Position].Period);
            }
        }

        [Fact]
        public void PremiumUserSendsADayAndTheServerReceivesItsReport()
        {
            using (var app = new TestApp())
            {
                var day = DateTime.Today.AddDays(-1);
                AddFood(day, Period.Breakfast, "Oats", "EC389|PR17");
                try
                {
                    // Adding an owned product and refreshing the store makes the user premium; the
                    // finally block removes the product again.
                    StoreService.Owned.Add(new StoreProduct(StoreInfo.Instance.Product1, "$9.99", "Purchased", true, "order-1"));
                    StoreInfo.Instance.RefreshAvailableProducts();
                    Assert.True(TestApp.RunUntil(() => TestApp.Storage.AppStats.IsPremium));
                    var journal = OpenJournal(app);
                    journal.LoadMoreCommand.Execute(journal.JournalItems.Last());
                    Assert.True(TestApp.RunUntil(() => journal.JournalItems.Count == 2));
                    journal.JournalItems[1].SendMailCommand.Execute(null);
                    var send = app.PageModel<SendJournalEmailPageModel>();
                    send.ToEmailModel.Email = "me@example";
                    // An address without a top-level domain is refused with the validation
                    // message.
                    send.SendCommand.Execute(null);
                    Assert.True(send.IsValidationErrorMessageVisible);
                    send.ToEmailModel.Email = "me@example.com";
                    send.IsRepliesEnabled = true;
                    send.FromName = "Coach";
                    send.FromEmailModel.Email = "coach@example.com";
                    // A valid address clears the message without another send attempt.
                    Assert.False(send.IsValidationErrorMessageVisible);
                    // Nothing is sent before the confirmation alert is accepted.
                    Assert.Empty(Outbox(app));
                    FormsPlatform.Alerts.Clear();
                    send.SendCommand.Execute(null);
                    // Sending asks for confirmation in a single alert naming the recipient, and
                    // SetResult(true) accepts it.
                    Assert.True(TestApp.RunUntil(() => FormsPlatform.Alerts.Count == 1));
                    Assert.Contains("me@example.com", FormsPlatform.Alerts[0].Message);
                    FormsPlatform.Alerts[0].SetResult(true);
                    // Expecting the journal page model again confirms that the send page closed
                    // after sending.
                    app.PageModel<JournalPageModel>();

                    var report = JsonConvert.DeserializeObject<EmailReportData>(File.ReadAllText(Outbox(app).Single()));
                    var date = day.ToString("yyyy-MM-dd");
                    // The report covers only the chosen day, so its first and last dates match,
                    // and it carries the reply-to name and address.
                    Assert.Equal(("me@example.com", "Coach", "coach@example.com", date, date), (report.ToEmail, report.ReplyToName, report.ReplyToEmail, report.FirstDate, report.LastDate));
                    Assert.Contains("Oats", report.DateXML.Single());
                    // Saturated fat is among the nutrients sent for a premium user, unlike in the
                    // free-user report below.
                    Assert.Contains(report.SelectedProperties, p => p.Property == "SaturatedFat");
                    // The recipient address is kept in the user settings.
                    Assert.Equal("me@example.com", TestApp.Storage.UserSettings.EmailAddress);
                }
                finally
                {
                    StoreService.Owned.Clear();
                }
            }
        }

        [Fact]
        public void FreeUserIsOfferedTheTrialAndTheStoreRefusesItSoNothingIsSent()
        {
            using (var app = new TestApp())
            {
                try
                {
                    // The price string given to NewStore yields a seven-day free trial.
                    Assert.Equal(7, NewStore("q10;q10;q10;_f7").DaysFree);
                    var journal = OpenJournal(app);
                    FormsPlatform.Alerts.Clear();
                    // For a free user, sending the week offers the trial instead of opening the
                    // send page.
                    journal.SendWeekJournalCommand.Execute(null);
                    Assert.True(TestApp.RunUntil(() => FormsPlatform.Alerts.Count == 1));
                    Assert.Equal(Resources.AppResources.StartFreeTrail, FormsPlatform.Alerts[0].Title);
                    Assert.Contains("7", FormsPlatform.Alerts[0].Message);
                    FormsPlatform.Alerts[0].SetResult(true);
                    // Accepting starts a purchase that the test store cancels, so the user stays
                    // free on the journal and nothing is sent.
                    Assert.True(TestApp.RunUntil(() => PremiumTests.Milestones().Contains("Purchase cancelled False")));
                    Assert.IsType<JournalPageModel>(app.CurrentPage.BindingContext);
                    Assert.False(TestApp.Storage.AppStats.IsPremium);
                    Assert.Empty(Outbox(app));

                    // in the ad-unlock mode a free user may send, without the nutrients premium unlocks
                    TestApp.RunUntil(() => TestApp.Storage.AppStats.ServerSettingsID != null, 1);
                    // Waits for the server settings first, so that their later arrival does not
                    // replace the variation set here.
                    TestApp.Storage.AppStats.Variations = "1,1,Test|LockResponse=3";
                    BL.Monetization.VariationService.Instance.ApplyVariation();
                    journal.SendWeekJournalCommand.Execute(null);
                    var send = app.PageModel<SendJournalEmailPageModel>();
                    send.ToEmailModel.Email = "me@example.com";
                    send.SendCommand.Execute(null);
                    Assert.True(TestApp.RunUntil(() => Outbox(app).Length == 1));
                    var report = JsonConvert.DeserializeObject<EmailReportData>(File.ReadAllText(Outbox(app).Single()));
                    // Only the four basic nutrients are sent, without the ones that premium
                    // unlocks.
                    Assert.Equal(new[] { "Calories", "TotalFat", "TotalCarbs", "Protein" }, report.SelectedProperties.Select(p => p.Property));
                }
                finally
                {
                    // Rebuilds StoreInfo with null price skus so that later tests see the default
                    // store.
                    NewStore(null);
                }
            }
        }
    }
}
