/*
 * Covers the weight page, the report and the goals page by driving page models and reading the
 * stored data. Tap and Popup find the weight popup by walking the current page's logical children
 * for a ContentView bound to the model. Points loads a graph source into GraphData and returns the
 * first bar height of each column, with column 0 being today and column 1 yesterday.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FoodJournal.Controls.Graph;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FoodJournal.Host;
using FoodJournal.Messages;
using FoodJournal.PageModels;
using FoodJournal.PageModels.Goals;
using FoodJournal.PageModels.Report;
using FoodJournal.PageModels.Settings;
using FoodJournal.PageModels.Today;
using FoodJournal.PageModels.Weight;
using Xamarin.Forms;
using Xunit;
using Entry = FoodJournal.Framework.Models.Entry;

namespace FoodJournal.Tests
{
    public class WeightReportGoalsTests
    {
        static T Popup<T>(Element e) where T : class
        {
            // Depth-first search: the first ContentView whose BindingContext is a T wins; null
            // means no such popup is shown.
            if (e is ContentView v && v.BindingContext is T t) return t;
            foreach (var c in ((IElementController)e).LogicalChildren)
                if (Popup<T>(c) is T found) return found;
            return null;
        }

        static WeightMeasurementPopupModel Tap(TestApp app, Action tap)
        {
            // Waits past the double-tap guard before the tap, then gives the popup time to appear;
            // the result is null once the popup has closed.
            TestApp.Run(0.6);
            tap();
            TestApp.Run(0.3);
            return Popup<WeightMeasurementPopupModel>(app.CurrentPage);
        }

        static double[] Points(IGraphDataSource source)
        {
            var data = new GraphData();
            data.Load(source, 10, 0);
            // Only the first bar series is read, so each column yields one height.
            return data.columns.Select(c => c.barheight[0]).ToArray();
        }

        [Fact]
        public void WeightFromThePopupShowsInTheGraphIsEditedByTappingItsBarAndDeleted()
        {
            using (var app = new TestApp())
            {
                app.PageModel<PhoneMealContainerPageModel>();
                var page = app.OpenMenu<WeightPageModel>(2);
                var popup = Tap(app, () => page.AddEntryCommand.Execute(null));
                Assert.Equal((DateTime.Today, false), (popup.Date, popup.CanDelete));
                popup.Weight.ValueString = "10";
                // 10 is out of range, so the popup stays open, the range alert is shown and
                // nothing is stored.
                Assert.Same(popup, Tap(app, () => popup.OkCommand.Execute(null)));
                Assert.Equal(Resources.AppResources.Validation_WeightRange, FormsPlatform.Alerts.Last().Message);
                Assert.Empty(TestApp.Storage.AllWeightMeasurements());

                popup.Weight.ValueString = "72.5";
                // A valid weight closes the popup and appears as today's bar.
                Assert.Null(Tap(app, () => popup.OkCommand.Execute(null)));
                Assert.Equal(72.5, Points(page.Graph)[0]);

                // Tapping today's bar reopens the popup for that entry, now with delete allowed.
                popup = Tap(app, () => page.Graph.BarClicked(0, 0));
                Assert.Equal(("72.5", true), (popup.Weight.ValueString, popup.CanDelete));
                Tap(app, () => popup.DeleteCommand.Execute(null));
                // Confirms the delete alert.
                FormsPlatform.Alerts.Last().SetResult(true);
                TestApp.Run(0.3);
                Assert.Null(Popup<WeightMeasurementPopupModel>(app.CurrentPage));
                Assert.Empty(TestApp.Storage.AllWeightMeasurements());
                // With nothing stored, every bar falls to zero.
                Assert.All(Points(page.Graph), p => Assert.Equal(0, p));
            }
        }

        [Fact]
        public void WeightInPoundsIsKeptInKilogramsAndMovesWithItsDate()
        {
            using (var app = new TestApp())
            {
                app.PageModel<PhoneMealContainerPageModel>();
                TestApp.Storage.UserSettings.WeightUnit = WeightUnit.Pounds;
                TestApp.Storage.UserSettings.TargetWeight = 60;
                var page = app.OpenMenu<WeightPageModel>(2);
                var popup = Tap(app, () => page.AddEntryCommand.Execute(null));
                // 154 is entered in pounds and dated yesterday.
                popup.Weight.ValueString = "154";
                popup.Date = DateTime.Today.AddDays(-1);
                Tap(app, () => popup.OkCommand.Execute(null));
                var saved = TestApp.Storage.AllWeightMeasurements().Single();
                // Storage keeps kilograms: 154 / Conversion.PoundPerKG.
                Assert.Equal((DateTime.Today.AddDays(-1), 154 / Conversion.PoundPerKG), (saved.Date, saved.Weight));
                // The graph shows pounds again: today's column is 0 and yesterday's is 154.
                Assert.Equal(new double[] { 0, 154 }, Points(page.Graph).Take(2).Select(p => Math.Round(p, 3)));
                // The target of 60 is stored in kilograms and shown as 60 × PoundPerKG.
                Assert.Equal(60 * Conversion.PoundPerKG, page.Graph.GetGoal().Value, 3);
            }
        }

        [Fact]
        public void ReportHasAChartOfTheDayTotalsPerDailyGoalLeavingOutLockedOnesForFreeUsers()
        {
            using (var app = new TestApp())
            {
                app.PageModel<PhoneMealContainerPageModel>();
                var sugar = NutritionPoint.GetByName("Sugar");
                // Sugar has no goal set; the free-user check depends on it being locked.
                TestApp.Storage.UserSettings.DailyGoals = new List<DailyGoal> { new DailyGoal { NutritionPoint = NutritionPoint.Calories, Goal = 2000 }, new DailyGoal { NutritionPoint = sugar }, new DailyGoal { NutritionPoint = NutritionPoint.Protein } };
                var apple = new FoodItem("Apple");
                apple.Nutrition.Read("EC200");
                apple.Nutrition.SetValue(NutritionPoint.Protein, 10);
                TestApp.Storage.AddEntry(new Entry(DateTime.Today, Period.Lunch, apple));
                // Yesterday has two entries of the same food, so its bars are twice a single
                // entry.
                TestApp.Storage.AddEntry(new Entry(DateTime.Today.AddDays(-1), Period.Lunch, apple));
                TestApp.Storage.AddEntry(new Entry(DateTime.Today.AddDays(-1), Period.Dinner, apple));
                TestApp.Storage.UpsertWorkout(new Workout("Walking") { Calories = 50 });

                var report = app.OpenMenu<ReportPageModel>(4);
                // A free user's report leaves out the locked Sugar chart.
                Assert.Equal(new[] { NutritionPoint.Calories, NutritionPoint.Protein }, report.DataList.Select(c => c.Property));
                // Today's calorie total has the workout's 50 taken off: 150 today, 400 yesterday,
                // and 0 for the day before.
                Assert.Equal(new double[] { 150, 400, 0 }, Points(report.DataList[0].Data).Take(3));
                // Protein has no workout effect: 10 today and 20 for yesterday's two entries.
                Assert.Equal(new double[] { 10, 20, 0 }, Points(report.DataList[1].Data).Take(3));
                Assert.Equal(2000, report.DataList[0].Data.GetGoal());

                TestApp.Storage.AppStats.IsPremium = true;
                // The goals page is opened between the two reports, and the report is then rebuilt
                // to show Sugar for a premium user.
                app.OpenMenu<GoalsPageModel>(6);
                report = app.OpenMenu<ReportPageModel>(4);
                Assert.Equal(new[] { NutritionPoint.Calories, sugar, NutritionPoint.Protein }, report.DataList.Select(c => c.Property));
            }
        }

        [Fact]
        public void GoalsAddAndRemoveDailyTargetsAndTodayFollowsTheGoal()
        {
            using (var app = new TestApp())
            {
                app.PageModel<PhoneMealContainerPageModel>();
                var settings = TestApp.Storage.UserSettings;
                var goals = app.OpenMenu<GoalsPageModel>(6);
                TestApp.Run(0.6);
                goals.AddTargetCommand.Execute(null);
                var select = app.PageModel<SelectNutritionsPageModel>();
                // Calories is not offered when a target is added.
                Assert.DoesNotContain(select.Items, i => i.Item == NutritionPoint.Calories);
                TestApp.Run(0.6);
                select.ItemSelectedCommand.Execute(select.Items.First(i => i.Item.Name == "Cholesterol"));
                goals = app.PageModel<GoalsPageModel>();
                Assert.True(TestApp.RunUntil(() => goals.DailyTargetList.Any(r => r.Property.Name == "Cholesterol")));
                Assert.Contains(settings.SelectedProperties, p => p.Name == "Cholesterol");

                // Setting the Calories value changes the goal straight away; Today's header shows
                // 1800 without saving again.
                goals.DailyTargetList.First(r => r.Property == NutritionPoint.Calories).Value = 1800;
                var today = app.OpenMenu<PhoneMealContainerPageModel>(0);
                Assert.True(TestApp.RunUntil(() => today.CurrentHeader?.DayNumber == "1800"));

                goals = app.OpenMenu<GoalsPageModel>(6);
                TestApp.Run(0.6);
                goals.RemoveDailyTargetCommand.Execute(goals.DailyTargetList.First(r => r.Property == NutritionPoint.Calories));
                // Removing a target asks for confirmation first.
                Assert.True(TestApp.RunUntil(() => FormsPlatform.Alerts.Count > 0));
                FormsPlatform.Alerts.Last().SetResult(true);
                Assert.True(TestApp.RunUntil(() => goals.DailyTargetList.All(r => r.Property != NutritionPoint.Calories)));
                // With Calories gone, the selected nutrition point falls back to the first
                // selected property.
                Assert.Equal(settings.SelectedProperties.First(), settings.SelectedNutritionPoint);

                TestApp.Run(0.6);
                goals.ChooseGoalCommand.Execute(null);
                // Choosing a goal opens the goal list with four options.
                Assert.Equal(4, app.PageModel<SelectOnboardingGoalPageModel>().Items.Count);
            }
        }
    }
}
