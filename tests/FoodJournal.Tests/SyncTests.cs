/*
 * Signs installs into an account on the local server through the on-screen sign-in steps, then
 * checks what sync moves. The cases are entries reaching a second install, data wiped on sign-out
 * and restored on sign-in, and nothing lost when no server answers. SignIn reads the PIN from the
 * server's outbox folder. Uploads repeats a sync trigger until an uploaded file and a newer
 * LastSync both show. AccountFile builds the path of a file in the account folder. Tap and Popup
 * come in through the static import of WelcomeOnboardingTests.
 */
using System;
using System.IO;
using System.Linq;
using FoodJournal.BL.Server;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Messages;
using FoodJournal.Models;
using FoodJournal.PageModels;
using FoodJournal.PageModels.Settings;
using FoodJournal.PageModels.Today;
using Xunit;
using static FoodJournal.Tests.WelcomeOnboardingTests;

namespace FoodJournal.Tests
{
    public class SyncTests
    {
        /// <summary>
        /// The sign-in steps on screen, with the PIN the server stand-in wrote to its outbox; returns once they have closed.
        /// </summary>
        static void SignIn(TestApp app, string server, string email)
        {
            var step = app.PageModel<OnboardingSettingsPageModel>();
            step.EmailModel.Email = email;
            Tap(step.NextCommand);
            // The PIN step is a new page model of the same type, so the wait needs an instance
            // different from the e-mail step.
            Assert.True(TestApp.RunUntil(() => app.CurrentPage.BindingContext is OnboardingSettingsPageModel m && m != step));
            var pin = (OnboardingSettingsPageModel)app.CurrentPage.BindingContext;
            pin.PinCode = File.ReadAllText(Path.Combine(server, "server", "outbox", $"pin-{email}.txt"));
            Tap(pin.NextCommand);
            // Sign-in counts as done once the e-mail is stored and no onboarding step is on
            // screen.
            Assert.True(TestApp.RunUntil(() => TestApp.Storage.AppStats.LoggedInEmail == email && !(app.CurrentPage.BindingContext is OnboardingSettingsPageModel)), "not signed in");
        }

        /// <summary>
        /// A sync started by trigger has finished with the upload there; a sync still running makes the app skip another, so the trigger repeats.
        /// </summary>
        static void Uploads(Action trigger, Func<bool> uploaded)
        {
            var last = TestApp.Storage.AppStats.LastSync;
            // LastSync must pass the value it had before the first trigger, so a sync that
            // finished earlier does not count.
            Func<bool> done = () => uploaded() && TestApp.Storage.AppStats.LastSync > last;
            // At most 5 triggers, each followed by a wait of up to 3 s: about 15 s before the
            // final assertion.
            for (int i = 0; i < 5 && !done(); i++)
            {
                trigger();
                TestApp.RunUntil(done, 3);
            }
            Assert.True(done(), "not uploaded");
        }

        static MealViewModel Lunch(TestApp app)
        {
            var today = app.OpenMenu<PhoneMealContainerPageModel>(0);
            // Today's meal pages have to be built, with the position past zero, before a meal tab
            // can be picked.
            Assert.True(TestApp.RunUntil(() => today.PeriodViewModels.Count > today.Position && today.Position > 0));
            return TodayTests.SelectedMeal(TodayTests.ShowMeal(app, Period.Lunch));
        }

        static string AccountFile(TestApp app, string email, string name) => Path.Combine(app.Folder, "server", "accounts", "mail-" + email, name);

        [Fact]
        public void EntryMadeOnOneInstallAppearsOnTheOther()
        {
            using (var first = new TestApp())
            {
                // The apple is logged before sign-in and the banana after, so the upload has to
                // carry both.
                TodayTests.AddFood(first, Lunch(first), "aple", "Apple, raw");
                Tap(first.OpenMenu<SettingsPageModel>(7).SignInCommand);
                SignIn(first, first.Folder, "ann@example.com");
                TodayTests.AddFood(first, Lunch(first), "banana", "Banana, raw");
                // Pear is written straight to storage for dinner, without going through the pages.
                TestApp.Storage.AddEntry(new Entry(DateTime.Today, Period.Dinner, new FoodItem("Pear")));
                var day = AccountFile(first, "ann@example.com", "Day-" + DateTime.Today.ToString("yyyy-MM-dd"));
                // SendSleep starts the sync. The account's file for today must end up holding the
                // banana.
                Uploads(first.App.SendSleep, () => File.Exists(day) && File.ReadAllText(day).Contains("Banana"));

                using (var second = new TestApp(onboarded: false, withServer: false))
                {
                    // The second install started without a server of its own; this points it at
                    // the first install's server.
                    ServerCall.BaseAddress = first.Server.BaseAddress;
                    Tap(second.PageModel<WelcomePageModel>().SignInCommand);
                    SignIn(second, first.Folder, "ann@example.com");
                    second.PageModel<PhoneMealContainerPageModel>();
                    var lunch = Lunch(second);
                    Assert.True(TestApp.RunUntil(() => new[] { "Apple, raw", "Banana, raw" }.All(c => lunch.OfType<EntryModelFoodItem>().Any(r => r.Caption == c))), "the entries did not arrive");
                    // The pear arrives as a recent dinner food, and the second install is not
                    // premium.
                    Assert.Equal("Pear", TestApp.Storage.GetRecentFoodItems(Period.Dinner).Single().Text);
                    Assert.False(TestApp.Storage.AppStats.IsPremium);
                }
            }
        }

        [Fact]
        public void SignOutWipesTheDataAndSigningInAgainBringsItBack()
        {
            using (var app = new TestApp())
            {
                Tap(app.OpenMenu<SettingsPageModel>(7).SignInCommand);
                SignIn(app, app.Folder, "bob@example.com");
                TestApp.Storage.AddEntry(new Entry(DateTime.Today, Period.Lunch, new FoodItem("Apple")));
                TestApp.Storage.UpsertWorkout(new Workout("Walking") { Date = DateTime.Today, Calories = 30 });
                // SendResume starts the sync. The workouts file in the account shows the upload
                // happened.
                Uploads(app.App.SendResume, () => File.Exists(AccountFile(app, "bob@example.com", "Workouts-All")));

                Tap(app.PageModel<SettingsPageModel>().SignOutCommand);
                var welcome = app.PageModel<WelcomePageModel>();
                // After sign-out, the data folder keeps only AppStats-All and UserSettings-All,
                // besides files starting with Stats, and the entry and workout are gone.
                Assert.Equal(new[] { "AppStats-All", "UserSettings-All" }, Directory.GetFiles(Path.Combine(app.Folder, "Data")).Select(Path.GetFileName).Where(f => !f.StartsWith("Stats")).OrderBy(f => f));
                Assert.Null(TestApp.Storage.AppStats.LoggedInEmail);
                Assert.Empty(TestApp.Storage.GetPeriodEntries(DateTime.Today, Period.Lunch));
                Assert.Empty(TestApp.Storage.GetDateWorkouts(DateTime.Today));

                Tap(welcome.SignInCommand);
                SignIn(app, app.Folder, "bob@example.com");
                app.PageModel<PhoneMealContainerPageModel>();
                // Signing in to the same account brings the entry and the workout back.
                Assert.Single(TestApp.Storage.GetPeriodEntries(DateTime.Today, Period.Lunch));
                Assert.Single(TestApp.Storage.GetDateWorkouts(DateTime.Today));
            }
        }

        [Fact]
        public void UnreachableServerLeavesTheDataAndAsksToTryAgain()
        {
            // With no server, the app uses the fallback address TestApp passes.
            using (var app = new TestApp(withServer: false))
            {
                TestApp.Storage.AddEntry(new Entry(DateTime.Today, Period.Lunch, new FoodItem("Apple")));
                var lastSync = TestApp.Storage.AppStats.LastSync;
                Tap(app.OpenMenu<SettingsPageModel>(7).SyncNowCommand);
                LongRunningActionPopupPageModel popup = null;
                // The popup is looked up again on each poll, since it may not be shown yet, until
                // it reaches the Error state.
                Assert.True(TestApp.RunUntil(() => (popup = Popup<LongRunningActionPopupPageModel>(app.CurrentPage))?.CurrentState == LongRunningActionPopupPageModel.State.Error));
                Assert.True(popup.TryAgainVisible);
                Assert.Single(TestApp.Storage.GetPeriodEntries(DateTime.Today, Period.Lunch));
                // A failed sync leaves both the entry and LastSync as they were.
                Assert.Equal(lastSync, TestApp.Storage.AppStats.LastSync);
            }
        }
    }
}
