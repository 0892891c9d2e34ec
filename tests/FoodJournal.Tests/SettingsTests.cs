/*
 * Opens Settings from the menu (index 7) and checks that its changes reach storage and the rest of
 * the app. The areas covered are meal choice on Today, reminder notifications, energy unit and
 * goals, sign-in and sync against the local server, and the profile photo. Views walks the logical
 * tree so tests can reach controls that are not pages, such as popups and button cells.
 * SetReminder works on the reminder popup opened by the preceding add or edit command, so it must
 * follow one of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FoodJournal.BL.Server;
using FoodJournal.BL.Sync;
using FoodJournal.Controls;
using FoodJournal.Controls.Cells;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Host;
using FoodJournal.Messages;
using FoodJournal.PageModels;
using FoodJournal.PageModels.Settings;
using FoodJournal.PageModels.Today;
using Xamarin.Forms;
using Xunit;

namespace FoodJournal.Tests
{
    public class SettingsTests
    {
        static SettingsPageModel OpenSettings(TestApp app)
        {
            app.PageModel<PhoneMealContainerPageModel>();
            return app.OpenMenu<SettingsPageModel>(7);
        }

        /// <summary>
        /// Depth-first walk of the logical tree that yields the element itself first, then each
        /// child's subtree.
        /// </summary>
        static IEnumerable<Element> Views(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Views));

        static void SetReminder(TestApp app, TimeSpan time)
        {
            TestApp.Run(0.3);
            // Exactly one reminder popup must be on the current page; its binding context is the
            // model that gets set and saved.
            var popup = (ReminderPageModel)Views(app.CurrentPage).OfType<ReminderPopup>().Single().BindingContext;
            popup.ReminderTime = time;
            popup.SaveCommand.Execute(null);
            TestApp.Run(0.3);
        }

        [Fact]
        public void AMealUnselectedDisappearsFromToday()
        {
            using (var app = new TestApp())
            {
                var settings = OpenSettings(app);
                settings.ChooseMealsCommand.Execute(null);
                var meals = app.PageModel<SelectMealtimesPageModel>();
                // Selecting Lunch in the picker turns it off, leaving breakfast, dinner and snack.
                meals.ItemSelectedCommand.Execute(meals.Items.First(i => i.Item == Period.Lunch));
                meals.DoneCommand.Execute(null);
                settings = app.PageModel<SettingsPageModel>();
                TestApp.Run(0.5);
                Assert.Equal(new[] { Period.Breakfast, Period.Dinner, Period.Snack }, settings.MealtimeList.Select(m => m.Period));
                Assert.Equal(new[] { Period.Breakfast, Period.Dinner, Period.Snack }, TestApp.Storage.UserSettings.SelectedMeals);
                NavigationMessage.Send(NavigationMessage.Message.SelectMenuItem, AppNavigation.AllMenuItems[0]);
                var today = app.PageModel<PhoneMealContainerPageModel>();
                // The header may not exist yet; the null-conditional keeps the wait going until
                // the header shows three meal titles.
                Assert.True(TestApp.RunUntil(() => today.CurrentHeader?.PeriodTitles.Count() == 3));
                Assert.DoesNotContain(today.CurrentHeader.PeriodTitles, t => t.Period == Period.Lunch);
            }
        }

        [Fact]
        public void AReminderAddedIsScheduledAtItsTimeAndEditsAndRemovalsReschedule()
        {
            using (var app = new TestApp())
            {
                var settings = OpenSettings(app);
                var at = DateTime.Now.AddHours(3);
                // Drops seconds and fractions so at is a whole minute, because the checks below
                // compare scheduled times with it exactly.
                at = new DateTime(at.Year, at.Month, at.Day, at.Hour, at.Minute, 0);
                settings.AddNewReminderCommand.Execute(null);
                SetReminder(app, at.TimeOfDay);
                Assert.Contains(NotificationService.Scheduled, n => n.time == at);
                // Two notifications are scheduled: the new reminder and one the settings already
                // held. That is also why two reminders remain after the edit.
                Assert.Equal(2, NotificationService.Scheduled.Count);

                // The reminder is picked by its time. Saving a new time replaces the old schedule
                // rather than adding a third.
                settings.EditReminderCommand.Execute(settings.RemindersList.Single(r => r.Reminder.Time == at.TimeOfDay));
                SetReminder(app, at.AddMinutes(30).TimeOfDay);
                Assert.Equal(2, TestApp.Storage.UserSettings.Reminders.Count);
                Assert.Contains(NotificationService.Scheduled, n => n.time == at.AddMinutes(30));
                Assert.DoesNotContain(NotificationService.Scheduled, n => n.time == at);

                settings.RemoveReminderCommand.Execute(settings.RemindersList.Single(r => r.Reminder.Time == at.AddMinutes(30).TimeOfDay));
                TestApp.Run(0.3);
                // Removal asks for confirmation. Answering yes leaves only the reminder that was
                // there before.
                FormsPlatform.Alerts.Last().SetResult(true);
                TestApp.Run(0.3);
                Assert.Single(NotificationService.Scheduled);
                Assert.Single(settings.RemindersList);
            }
        }

        [Fact]
        public void SwitchingToKilojoulesConvertsTheGoalsAndBack()
        {
            using (var app = new TestApp())
            {
                // Goals are put in storage before Settings opens, so the page starts with them.
                TestApp.Storage.UserSettings.SetDailyGoal(NutritionPoint.Calories, 2000);
                TestApp.Storage.UserSettings.SetDailyGoal(NutritionPoint.Protein, 50);
                var settings = OpenSettings(app);
                settings.EnergyUnit = EnergyUnit.Kj;
                var saved = TestApp.Storage.UserSettings;
                // 2000 kcal × 4.184 = 8368 kJ. The kilojoule goal replaces the calorie goal, while
                // protein keeps its 50.
                Assert.Equal(8368f, saved.GetDailyTarget(NutritionPoint.KiloJoule).Value, 0);
                Assert.Null(saved.GetDailyTarget(NutritionPoint.Calories));
                Assert.Equal(50f, saved.GetDailyTarget(NutritionPoint.Protein));
                Assert.Equal(NutritionPoint.KiloJoule, saved.SelectedNutritionPoint);
                Assert.Equal(NutritionPoint.KiloJoule, settings.SelectedTotal.Item);
                settings.EnergyUnit = EnergyUnit.Kcal;
                // Switching back converts 8368 kJ to 2000 kcal and makes calories the selected
                // total again.
                Assert.Equal(2000f, saved.GetDailyTarget(NutritionPoint.Calories).Value, 0);
                Assert.Equal(NutritionPoint.Calories, saved.SelectedNutritionPoint);
            }
        }

        [Fact]
        public void SigningInShowsTheAccountAndSyncNowSendsTheSettingsAndSignOutReturnsToWelcome()
        {
            using (var app = new TestApp())
            {
                var settings = OpenSettings(app);
                // The Sign in cell is found by its resource text among the page's logical
                // children.
                var signIn = Views(app.CurrentPage).OfType<ButtonCell>().First(b => b.Text == Resources.AppResources.SignIn);
                Assert.True(signIn.IsVisible);
                SignInService.Email = "me@example.com";
                // Sign-in runs through the service directly. The local server writes the PIN to a
                // file in its outbox, which is read back here.
                Assert.Equal(SignInService.RequestPinInResponse.OK, Task.Run(SignInService.RequestLoginPin).Result);
                SignInService.PinCode = File.ReadAllText(Path.Combine(app.Folder, "server", "outbox", "pin-me@example.com.txt"));
                Assert.Equal(SignInService.ValidatePinInResponse.OK, Task.Run(SignInService.ValidateLoginPin).Result);
                // The sync task is repeated until one call returns true. After that the Sign in
                // cell hides and the short signed-in view shows.
                Assert.True(TestApp.RunUntil(() => Task.Run(() => SyncService.SyncTask(false)).Result));
                Assert.True(TestApp.RunUntil(() => !signIn.IsVisible));
                Assert.True(settings.ShowSignedInShort);
                settings.FromName = "Sam Sync";
                settings.SyncNowCommand.Execute(null);
                var account = Path.Combine(app.Folder, "server", "accounts", "mail-me@example.com");
                // Sync now must upload, to the account folder, a UserSettings file that holds the
                // name just set.
                Assert.True(TestApp.RunUntil(() => Directory.GetFiles(account, "UserSettings*").Any(f => File.ReadAllText(f).Contains("Sam Sync"))));
                settings.SignOutCommand.Execute(null);
                app.PageModel<WelcomePageModel>();
                // Signing out leads to the welcome page and clears the stored e-mail.
                Assert.True(string.IsNullOrEmpty(TestApp.Storage.AppStats.LoggedInEmail));
            }
        }

        [Fact]
        public void WithoutACameraNoPhotoIsTakenAndAKeptPhotoCanBeDeleted()
        {
            using (var app = new TestApp())
            {
                var settings = OpenSettings(app);
                Assert.False(settings.ShowProfilePicture);
                // With no camera available, taking a photo leaves no picture.
                settings.TakePhotoCommand.Execute(null);
                TestApp.Run(0.5);
                Assert.False(settings.HasProfilePicture);
                // Any file at the profile path counts as a kept photo. ShowProfilePicture reflects
                // it at once, and deleting the photo turns both flags off.
                File.WriteAllBytes(Path.Combine(app.Folder, "Pictures", "Profile.jpg"), new byte[] { 1, 2, 3 });
                Assert.True(settings.ShowProfilePicture);
                settings.DeletePhotoCommand.Execute(null);
                Assert.False(settings.HasProfilePicture);
                Assert.False(settings.ShowProfilePicture);
            }
        }
    }
}
