/*
 * Runs first-start onboarding from the welcome page through its steps to Today, checking the
 * settings it saves, and covers skipping and signing in by an emailed PIN. Start opens the steps
 * for one welcome goal; Next taps Next, waits for a new step model and checks its control type;
 * Finish steps to Summary and then to Today. Tap and Popup are internal so other test classes can
 * use them. Every TestApp here starts with onboarded: false, so the welcome page opens first.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Host;
using FoodJournal.PageModels;
using FoodJournal.PageModels.Settings;
using FoodJournal.PageModels.Today;
using FoodJournal.Pages;
using FoodJournal.Pages.Onboarding;
using Xunit;

namespace FoodJournal.Tests
{
    public class WelcomeOnboardingTests
    {
        /// <summary>
        /// A user's tap: after the app's half-second double-tap guard.
        /// </summary>
        internal static void Tap(ICommand command, object parameter = null)
        {
            TestApp.Run(0.6);
            command.Execute(parameter);
        }

        /// <summary>
        /// The model of a popup view shown over the page.
        /// </summary>
        internal static T Popup<T>(Xamarin.Forms.Element e) where T : class
            => e is Xamarin.Forms.ContentView v && v.BindingContext is T t ? t
            : ((Xamarin.Forms.IElementController)e).LogicalChildren.Select(Popup<T>).FirstOrDefault(m => m != null);

        static OnboardingSettingsPageModel Next(TestApp app, OnboardingSettingsPageModel from, Type step = null)
        {
            Tap(from.NextCommand);
            // Each step is a new page model, so the wait ends once the current page is bound to a
            // model other than the one left.
            Assert.True(TestApp.RunUntil(() => app.CurrentPage.BindingContext is OnboardingSettingsPageModel m && m != from), "no next step after " + from.Title);
            var next = (OnboardingSettingsPageModel)app.CurrentPage.BindingContext;
            // With no step given, the type is compared with itself and the assert always passes.
            Assert.Equal(step ?? next.CurrentOnboardingPage.ControlType, next.CurrentOnboardingPage.ControlType);
            return next;
        }

        static OnboardingSettingsPageModel Start(TestApp app, OnboardingGoal goal)
        {
            var welcome = app.PageModel<WelcomePageModel>();
            // The tapped goal is passed as the command parameter, taken from the welcome page's
            // own goal list.
            Tap(welcome.OpenIndividualStepsCommand, welcome.Goals.First(g => g.Item == goal));
            return app.PageModel<OnboardingSettingsPageModel>();
        }

        /// <summary>
        /// Next through the remaining steps (Profile only where the device takes pictures) to Today.
        /// </summary>
        static void Finish(TestApp app, OnboardingSettingsPageModel step)
        {
            // The number of steps varies, so the loop stops on Summary instead of counting.
            while (step.CurrentOnboardingPage.ControlType != typeof(Summary))
                step = Next(app, step);
            // Next on Summary ends onboarding and opens Today.
            Tap(step.NextCommand);
            app.PageModel<PhoneMealContainerPageModel>();
        }

        [Fact]
        public void WeightGoalStepsSaveTheSettingsAndNextStartOpensToday()
        {
            using (var app = new TestApp(onboarded: false))
            {
                var welcome = app.PageModel<WelcomePageModel>();
                Tap(welcome.GetStartedCommand);
                // Two taps move the welcome page on to its third view, the goal list.
                Tap(welcome.GetStartedCommand);
                Assert.Equal(2, welcome.View);
                var step = Start(app, OnboardingGoal.LoseMaintainOrGainWeight);
                Assert.Equal(typeof(WeightGoal), step.CurrentOnboardingPage.ControlType);
                Tap(step.OpenChooseUnitsPageCommand);
                var units = app.PageModel<ChooseUnitsModalPageModel>();
                (units.WeightUnit, units.HeightUnit, units.EnergyUnit) = (WeightUnit.Kilogram, HeightUnit.Centimeter, EnergyUnit.Kj);
                Tap(units.CloseModalPageCommand);
                // Closing the units page returns to the same step, which then shows weight in the
                // chosen unit.
                Assert.Same(step, app.PageModel<OnboardingSettingsPageModel>());
                Assert.Equal(WeightUnit.Kilogram, step.CurrentWeight.Unit);
                step.CurrentWeight.ValueString = "80";
                step.TargetWeight.ValueString = "75";
                step.Program = FoodJournal.Framework.Enums.Program.Normal;
                // From 80 to 75 on the Normal program the step shows 70 days, and GoalDate below
                // is saved as today plus 70.
                Assert.Contains("70", step.DayCount);

                step = Next(app, step, typeof(AboutYou));
                step.Gender = Gender.Female;
                step.Age = "40";
                step.Height.Centimeter = 170;
                step.ExerciseFrequency = ExerciseFrequency.OneThreeTimes;

                step = Next(app, step, typeof(Reminders));
                Tap(step.AddNewReminderCommand);
                TestApp.Run(0.5);
                // The reminder editor is a popup on the step page, not a page of its own.
                var reminder = Popup<ReminderPageModel>(app.CurrentPage);
                reminder.ReminderTime = new TimeSpan(7, 30, 0);
                reminder.SaveCommand.Execute(null);
                Assert.Contains(step.RemindersList, r => r.Reminder.Time == new TimeSpan(7, 30, 0));
                step = Next(app, step);
                // After leaving the Reminders step, one notification is scheduled for each checked
                // reminder.
                Assert.Equal(NotificationService.Scheduled.Count, TestApp.Storage.UserSettings.Reminders.Count(r => r.Checked));
                Finish(app, step);
                var today = app.PageModel<PhoneMealContainerPageModel>();
                // The header waits for the energy goal worked out from the entered profile, which
                // is also saved as the KiloJoule daily goal.
                Assert.True(TestApp.RunUntil(() => today.CurrentHeader?.DayNumber == "6337"));
                Assert.StartsWith("Kilojoules", today.CurrentHeader.DayNumberTitle);

                var settings = TestApp.Storage.UserSettings;
                Assert.Equal((OnboardingGoal.LoseMaintainOrGainWeight, HeightUnit.Centimeter, EnergyUnit.Kj, Gender.Female), (settings.OnboardingGoal, settings.HeightUnit, settings.EnergyUnit, settings.Gender));
                Assert.Equal((80f, 75f, 170f, 40), (settings.LastWeight, settings.TargetWeight, settings.Height, settings.AgeWhenGoalsSet));
                Assert.Equal(DateTime.Today.AddDays(70), settings.GoalDate);
                Assert.Equal(6337f, settings.DailyGoals.Single(g => g.NutritionPoint == NutritionPoint.KiloJoule).Goal);
                Assert.Contains(settings.Reminders, r => r.Checked && r.Time == new TimeSpan(7, 30, 0));

                // the second start, as TestApp starts the app
                StaticSettings.InterfacesRegistered = false;
                // Reset so the restarted app registers its services again and has a fresh 500 ms
                // guard.
                AppNavigation.doubleEventSupressor = new FoodJournal.Framework.Utils.DoubleEventSupressor(500);
                // Restarting on the same folder and server shows that onboarding was saved: the
                // app opens straight to Today.
                app.App = FoodJournal.Host.Program.Start(app.Folder, app.Server.BaseAddress, true, false);
                app.PageModel<PhoneMealContainerPageModel>();
            }
        }

        [Fact]
        public void NutritionOtherAndSkipGoals()
        {
            using (var app = new TestApp(onboarded: false))
            {
                var step = Start(app, OnboardingGoal.TrackSpecificNutritionGoals);
                Assert.Equal(typeof(Nutrition), step.CurrentOnboardingPage.ControlType);
                Tap(step.AddTargetCommand);
                var select = app.PageModel<SelectNutritionsPageModel>();
                // The first unlocked item is used, since locked items cannot be added.
                var added = select.Items.First(i => !i.IsLocked).Item;
                Tap(select.ItemSelectedCommand, select.Items.First(i => i.Item == added));
                // Selecting an item returns to the same step, where its target appears.
                Assert.Same(step, app.PageModel<OnboardingSettingsPageModel>());
                step.DailyTargetList.Single(r => r.Property == added).Value = 2000;
                Finish(app, step);
                Assert.Equal(OnboardingGoal.TrackSpecificNutritionGoals, TestApp.Storage.UserSettings.OnboardingGoal);
                Assert.Equal(2000f, TestApp.Storage.UserSettings.DailyGoals.Single(g => g.NutritionPoint == added).Goal);
            }
            using (var app = new TestApp(onboarded: false))
            {
                var step = Start(app, OnboardingGoal.Other);
                Assert.Equal(typeof(OtherGoal), step.CurrentOnboardingPage.ControlType);
                step.OtherGoalText = "Eat more greens";
                Finish(app, step);
                Assert.Equal((OnboardingGoal.Other, "Eat more greens"), (TestApp.Storage.UserSettings.OnboardingGoal, TestApp.Storage.UserSettings.OnboardingGoalText));
            }
            using (var app = new TestApp(onboarded: false))
            {
                var alerts = FormsPlatform.Alerts.Count;
                Tap(app.PageModel<WelcomePageModel>().SkipCommand);
                // Skip asks for confirmation before leaving the welcome page.
                Assert.True(TestApp.RunUntil(() => FormsPlatform.Alerts.Count > alerts), "no confirmation");
                TestApp.Run(0.6);
                FormsPlatform.Alerts.Last().SetResult(true);
                var step = app.PageModel<OnboardingSettingsPageModel>();
                // A confirmed skip goes straight to the Reminders step, and Next from there opens
                // Today.
                Assert.Equal(typeof(Reminders), step.CurrentOnboardingPage.ControlType);
                Tap(step.NextCommand);
                app.PageModel<PhoneMealContainerPageModel>();
                Assert.Equal(OnboardingGoal.Skip, TestApp.Storage.UserSettings.OnboardingGoal);
            }
        }

        [Fact]
        public void SignInByEmailedPin()
        {
            using (var app = new TestApp(onboarded: false))
            {
                var welcome = app.PageModel<WelcomePageModel>();
                Tap(welcome.SignInCommand);
                var step = app.PageModel<OnboardingSettingsPageModel>();
                Assert.Equal(typeof(SignIn), step.CurrentOnboardingPage.ControlType);
                step.EmailModel.Email = "ann@example.com";
                step = Next(app, step, typeof(SignInPin));
                // The PIN is read from the file that the test server writes for the address in its
                // outbox folder.
                step.PinCode = File.ReadAllText(Path.Combine(app.Folder, "server", "outbox", "pin-ann@example.com.txt"));
                Tap(step.NextCommand);
                // A correct PIN returns to the original welcome page, signed in.
                Assert.True(TestApp.RunUntil(() => app.CurrentPage.BindingContext == welcome), "not back on the welcome page");
                Assert.True(welcome.IsSignedIn);
                Assert.Equal("ann@example.com", TestApp.Storage.AppStats.LoggedInEmail);
                // LastSync within the last minute shows that signing in started a sync.
                Assert.True(TestApp.Storage.AppStats.LastSync > DateTime.Now.AddMinutes(-1));
            }
        }

        [Fact]
        public void MalformedEmailAndWrongPinAreRefused()
        {
            using (var app = new TestApp(onboarded: false))
            {
                Tap(app.PageModel<WelcomePageModel>().SignInCommand);
                var step = app.PageModel<OnboardingSettingsPageModel>();
                var page = (OnboardingSettingsPage)app.CurrentPage;
                step.EmailModel.Email = "ann@example";
                TestApp.Run(0.6);
                // The page's own handler is called so that its validation runs.
                page.NextClicked();
                Assert.Equal(FoodJournal.Resources.AppResources.Validation_Email, step.PageValidation.ValidationErrorMessages);
                TestApp.Run(0.6);
                Assert.Same(step, app.CurrentPage.BindingContext);
                // A refused address sends nothing, so the outbox stays empty.
                Assert.Empty(Directory.GetFiles(Path.Combine(app.Folder, "server", "outbox")));

                step.EmailModel.Email = "ann@example.com";
                step = Next(app, step, typeof(SignInPin));
                step.PinCode = "x";
                var alerts = FormsPlatform.Alerts.Count;
                Tap(step.NextCommand);
                Assert.True(TestApp.RunUntil(() => FormsPlatform.Alerts.Count > alerts), "no alert");
                // A wrong PIN raises the invalid-PIN alert, keeps the step open and leaves no
                // signed-in address.
                Assert.Equal(FoodJournal.Resources.AppResources.Alert_InvalidPin, FormsPlatform.Alerts.Last().Message);
                Assert.Same(step, app.CurrentPage.BindingContext);
                Assert.Null(TestApp.Storage.AppStats.LoggedInEmail);
            }
        }
    }
}
