/*
 * Drives the app end to end through TestApp: each test seeds TestApp.Storage (weight, unit
 * settings, entries or workouts), opens pages through the menu, runs commands on page models and
 * then checks both the page models and storage. PickExercise and Done wrap the shared path from
 * the workout list through the exercise picker to the workout page and back. A weight measurement
 * must be stored before a workout's energy can be computed. TestApp.Run and RunUntil give pages
 * time to load or refresh before each command or assertion.
 */
using System;
using System.Linq;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Host;
using FoodJournal.Messages;
using FoodJournal.Models;
using FoodJournal.PageModels.Exercise;
using FoodJournal.PageModels.Journal;
using FoodJournal.PageModels.Today;
using Xunit;

namespace FoodJournal.Tests
{
    public class WorkoutTests
    {
        /// <summary>
        /// Opens menu entry 1 (the workout list), starts a new entry, filters the exercise picker
        /// by caption and returns the workout page that the selection opens.
        /// </summary>
        static WorkoutPageModel PickExercise(TestApp app, string caption)
        {
            var list = app.OpenMenu<WorkoutListPageModel>(1);
            TestApp.Run(0.6);
            list.AddEntryCommand.Execute(null);
            var picker = app.PageModel<ExerciseListPageModel>();
            picker.SearchText = caption;
            TestApp.Run(0.6);
            // Skips the "new item" row and takes the first real exercise whose caption starts with
            // the search text; First throws if nothing matches.
            picker.ItemSelectedCommand.Execute(picker.Items.First(i => !i.IsNewItem && i.Caption.StartsWith(caption)));
            return app.PageModel<WorkoutPageModel>();
        }

        /// <summary>
        /// Saves the workout being edited and returns the workout list page it navigates back to.
        /// </summary>
        static WorkoutListPageModel Done(TestApp app, WorkoutPageModel workout)
        {
            TestApp.Run(0.6);
            workout.DoneCommand.Execute(null);
            return app.PageModel<WorkoutListPageModel>();
        }

        [Fact]
        public void AddedWorkoutBurnsMetTimesWeightAndLowersTheDayOnTodayAndInTheJournal()
        {
            using (var app = new TestApp())
            {
                app.PageModel<PhoneMealContainerPageModel>();
                TestApp.Storage.UserSettings.SelectedNutritionPoint = NutritionPoint.Calories;
                TestApp.Storage.UpsertWeightMeasurement(new WeightMeasurement(DateTime.Today, 70));
                var apple = new FoodItem("Apple");
                apple.Nutrition.Read("EC200");
                TestApp.Storage.AddEntry(new Entry(DateTime.Today, Period.Lunch, apple));

                var workout = PickExercise(app, "Yoga");
                workout.Minutes = 30;
                var list = Done(app, workout);
                // Yoga is expected to give 3 × 70 kg × 30 min / 60 = 105 kcal.
                Assert.Equal(3f * 70 * 30 / 60, TestApp.Storage.AllWorkouts().Single().Calories.Value, 3);
                Assert.Equal("105", list.PeriodViews.Single().TotalAmount);

                var today = app.OpenMenu<PhoneMealContainerPageModel>(0);
                // The day header shows 200 kcal from the apple minus 105 burned, giving 95; the
                // header is polled because Today refreshes after navigation.
                Assert.True(TestApp.RunUntil(() => today.CurrentHeader?.DayNumber == "95"), today.CurrentHeader?.DayNumber);
                var journal = app.OpenMenu<JournalPageModel>(3);
                Assert.True(TestApp.RunUntil(() => journal.JournalItems?.Any(d => d.Date == DateTime.Today) == true));
                var day = journal.JournalItems.First(d => d.Date == DateTime.Today);
                Assert.Equal("95", day.AmountHeader);
                // The journal keeps burned energy in its own Exercise period.
                Assert.Equal(105f, day.JournalDayPeriodModels.Single(p => p.Period == Period.Exercise).TotalAmount);
            }
        }

        [Fact]
        public void EditedWorkoutIsSavedOnBackAndDeletedWorkoutLeavesTheList()
        {
            using (var app = new TestApp())
            {
                app.PageModel<PhoneMealContainerPageModel>();
                TestApp.Storage.UpsertWeightMeasurement(new WeightMeasurement(DateTime.Today, 80));
                var list = Done(app, PickExercise(app, "Running"));
                // Running at 80 kg with the default duration gives 140. Raising the time to 60
                // minutes below gives 560, four times as much, which fits a 15-minute default.
                Assert.Equal("140", list.PeriodViews.Single().TotalAmount);

                TestApp.Run(0.6);
                list.EditEntryCommand.Execute(list.PeriodViews.Single().OfType<EntryModelWorkout>().Single());
                var workout = app.PageModel<WorkoutPageModel>();
                // An existing workout has no toolbar items, so its edits are saved by pressing
                // back.
                Assert.Empty(app.CurrentPage.ToolbarItems);
                workout.Minutes = 60;
                app.CurrentPage.SendBackButtonPressed();
                list = app.PageModel<WorkoutListPageModel>();
                Assert.True(TestApp.RunUntil(() => list.PeriodViews.Single().TotalAmount == "560"));

                TestApp.Run(0.6);
                list.EditEntryCommand.Execute(list.PeriodViews.Single().OfType<EntryModelWorkout>().Single());
                workout = app.PageModel<WorkoutPageModel>();
                TestApp.Run(0.6);
                workout.DeleteCommand.Execute(null);
                // Delete asks for confirmation first; SetResult(true) accepts it.
                Assert.True(TestApp.RunUntil(() => FormsPlatform.Alerts.Count > 0));
                FormsPlatform.Alerts.Last().SetResult(true);
                list = app.PageModel<WorkoutListPageModel>();
                Assert.True(TestApp.RunUntil(() => list.PeriodViews.Count == 0));
                Assert.Empty(TestApp.Storage.AllWorkouts());
            }
        }

        [Fact]
        public void EnergyNeedsAWeightAndSpeedExercisesFollowTheFormulaInTheUsersUnits()
        {
            using (var app = new TestApp())
            {
                app.PageModel<PhoneMealContainerPageModel>();
                var workout = PickExercise(app, "Yoga");
                // With no stored weight, the page shows an error and leaves Energy null.
                Assert.True(workout.ShowWeightError);
                Assert.Null(workout.Energy);

                TestApp.Run(0.6);
                TestApp.Storage.UserSettings.HeightUnit = HeightUnit.FeetAndInches;
                TestApp.Storage.UserSettings.EnergyUnit = EnergyUnit.Kj;
                TestApp.Storage.UpsertWeightMeasurement(new WeightMeasurement(DateTime.Today, 70));
                workout = PickExercise(app, "Running (6 mi/h");
                Assert.False(workout.ShowWeightError);
                // MET for running comes from speed in mi/h: 0.0312 × 6² + 1.104 × 6 + 1.154. Over
                // the 15-minute default, 6 mi/h covers 1.5 miles, and kJ is kcal × 4.184.
                var met = 0.0312f * 36 + 1.104f * 6 + 1.154f;
                Assert.Equal(6f, workout.Speed.Value, 3);
                Assert.Equal(1.5f, workout.Distance.Value, 3);
                Assert.Equal(met, workout.MET.Value, 3);
                Assert.Equal(met * 70 * 15 / 60 * 4.184f, workout.Energy.Value, 1);
                // Changing the distance keeps the time, so 3 miles in 15 minutes gives 12 mi/h.
                workout.Distance = 3;
                Assert.Equal(12f, workout.Speed.Value, 3);
                // 4184 kJ is 1000 kcal, so MET is worked back as 1000 / 70 kg / 15 min × 60 ≈
                // 57.14.
                workout.Energy = 4184;
                Assert.Equal(1000f / 70 / 15 * 60, workout.MET.Value, 3);
                Done(app, workout);
                // Storage keeps calories in kcal, whatever energy unit is shown.
                Assert.Equal(1000f, TestApp.Storage.AllWorkouts().Single().Calories.Value, 1);
            }
        }

        [Fact]
        public void ListShowsTheNewestWorkouts()
        {
            using (var app = new TestApp())
            {
                app.PageModel<PhoneMealContainerPageModel>();
                // Stores MaxWorkouts + 1 workouts, one per day going back from today, so the list
                // has to drop the oldest one.
                for (int i = 0; i <= WorkoutListPageModel.MaxWorkouts; i++)
                    TestApp.Storage.UpsertWorkout(new Workout("Walking") { Date = DateTime.Today.AddDays(-i) });
                var list = app.OpenMenu<WorkoutListPageModel>(1);
                Assert.Equal(WorkoutListPageModel.MaxWorkouts, list.PeriodViews.Count);
                Assert.Equal(DateTime.Today, list.PeriodViews.First().Date);
            }
        }
    }
}
