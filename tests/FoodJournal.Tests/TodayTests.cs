/*
 * Exercises the Today screen through its page models: picking a meal tab, searching for food,
 * adding, editing and deleting entries and notes, and reading meal and day totals. ShowMeal,
 * OpenSearch, Find and AddFood are shared steps that RecipeTests and SyncTests also call. Each
 * step waits for the screen it needs rather than sleeping a fixed time. The 0.6 s pauses before
 * commands outlast the app's 500 ms double-event guard. Popup searches the logical tree for the
 * editor popup used for notes.
 */
using System;
using System.Linq;
using FoodJournal.Controls;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Host;
using FoodJournal.Models;
using FoodJournal.PageModels;
using FoodJournal.PageModels.Today;
using Xamarin.Forms;
using Xunit;

namespace FoodJournal.Tests
{
    public class TodayTests
    {
        /// <summary>
        /// The selected meal is the view model at the pager's current position.
        /// </summary>
        internal static MealViewModel SelectedMeal(PhoneMealContainerPageModel today) => today.PeriodViewModels[today.Position];

        // Today on screen with the given meal's tab of the given day selected.
        internal static PhoneMealContainerPageModel ShowMeal(TestApp app, Period period, int days = 0)
        {
            var today = app.PageModel<PhoneMealContainerPageModel>();
            var date = DateTime.Today.AddDays(days);
            // A position above zero and the header's date show that the pager has settled on the
            // requested day before a meal title is chosen.
            Assert.True(TestApp.RunUntil(() => today.Position > 0 && today.CurrentHeader.Date == date));
            today.CurrentHeader.SelectPeriodCommand.Execute(today.CurrentHeader.PeriodTitles.First(t => t.Period == period));
            Assert.True(TestApp.RunUntil(() => SelectedMeal(today).Period == period && SelectedMeal(today).Date == date));
            return today;
        }

        internal static SearchPageModel OpenSearch(TestApp app, MealViewModel meal)
        {
            TestApp.Run(0.6);
            meal.AddEntryCommand.Execute(null);
            var search = app.PageModel<SearchPageModel>();
            // The wait ends once GroupedItems is set, so callers can read the groups right away.
            Assert.True(TestApp.RunUntil(() => search.GroupedItems != null));
            return search;
        }

        internal static SelectableFoodItemModel Find(SearchPageModel search, string query, string caption)
        {
            search.SearchText = query;
            // Fails with the caption in its message if no result carries it. The misspelled
            // queries callers pass, such as "aple", are expected to match.
            Assert.True(TestApp.RunUntil(() => search.SearchItems?.Any(i => i.Caption == caption) == true), "search lists no " + caption);
            return search.SearchItems.First(i => i.Caption == caption);
        }

        internal static EntryModelFoodItem AddFood(TestApp app, MealViewModel meal, string query, string caption)
        {
            var search = OpenSearch(app, meal);
            search.SearchItemSelectedCommand.Execute(Find(search, query, caption));
            app.PageModel<PhoneMealContainerPageModel>();
            // The row appears after the return to Today, so the step waits for it by caption.
            Assert.True(TestApp.RunUntil(() => meal.OfType<EntryModelFoodItem>().Any(r => r.Caption == caption)));
            return meal.OfType<EntryModelFoodItem>().First(r => r.Caption == caption);
        }

        /// <summary>
        /// Returns the binding context of the first EditorPopup found depth-first in the logical
        /// tree, or null when none is shown.
        /// </summary>
        static EditorPopupPageModel Popup(Element e) => e is EditorPopup p ? (EditorPopupPageModel)p.BindingContext
            : ((IElementController)e).LogicalChildren.Select(Popup).FirstOrDefault(m => m != null);

        [Fact]
        public void PickedFoodIsAddedToTheMealAndListedAsRecentNextDay()
        {
            using (var app = new TestApp())
            {
                TestApp.Storage.UserSettings.SetDailyGoal(NutritionPoint.Calories, 2000);
                var today = ShowMeal(app, Period.Lunch);
                var meal = SelectedMeal(today);
                var search = OpenSearch(app, meal);
                // Before anything is typed, the last group already lists the apple.
                Assert.Contains(search.GroupedItems.Last(), i => i.Caption == "Apple, raw");
                search.SearchItemSelectedCommand.Execute(Find(search, "aple", "Apple, raw"));
                app.PageModel<PhoneMealContainerPageModel>();
                Assert.True(TestApp.RunUntil(() => meal.OfType<EntryModelFoodItem>().Any()));
                // With the 2000 goal, the day number shows what remains: 2000 − 95 = 1905.
                Assert.Equal(("95", "1905"), (meal.PeriodNumber, today.CurrentHeader.DayNumber));

                // Moves the pager to tomorrow, where the apple must be the only item in the My
                // recent group.
                today.Position = today.PeriodViewModels.ToList().FindIndex(m => m.Date == DateTime.Today.AddDays(1));
                search = OpenSearch(app, SelectedMeal(ShowMeal(app, Period.Lunch, 1)));
                Assert.Equal("Apple, raw", search.GroupedItems.First(g => g.Title.StartsWith("My recent")).Single().Caption);
            }
        }

        [Fact]
        public void NewFoodItemWithItsNutritionIsSavedAndFoundAgain()
        {
            using (var app = new TestApp())
            {
                var meal = SelectedMeal(ShowMeal(app, Period.Lunch));
                var search = OpenSearch(app, meal);
                // A search with no match offers a row, captioned with "(new item)", that creates
                // the item.
                var newItem = Find(search, "Grandma's pie", "Grandma's pie (new item)");
                TestApp.Run(0.6);
                search.SearchItemSelectedCommand.Execute(newItem);
                var item = app.PageModel<FoodItemPageModel>();
                item.SelectNutritionViewCommand.Execute("true");
                // Calories are set on the new item before Done, which saves it and logs it to
                // lunch.
                item.FoodItemNutritionsList.First(r => r.Property == NutritionPoint.Calories).Value = 250;
                item.DoneCommand.Execute(null);
                app.PageModel<PhoneMealContainerPageModel>();
                Assert.True(TestApp.RunUntil(() => meal.OfType<EntryModelFoodItem>().Any()));
                Assert.Equal("250", meal.OfType<EntryModelFoodItem>().Single().OnePropertyAmount);

                search = OpenSearch(app, SelectedMeal(ShowMeal(app, Period.Dinner)));
                // Found again from another meal, the saved item keeps its 250 calories.
                Assert.Equal(250f, Find(search, "grandma", "Grandma's pie").GetFoodItem().Nutrition.GetValue(NutritionPoint.Calories));
            }
        }

        [Fact]
        public void EntryServingIsChangedAndTheEntryDeleted()
        {
            using (var app = new TestApp())
            {
                // With meal times shown, the meal's first row is its time row; it is set to 12:30
                // here and stored for lunch.
                TestApp.Storage.UserSettings.ShowMealTime = true;
                var today = ShowMeal(app, Period.Lunch);
                var meal = SelectedMeal(today);
                AddFood(app, meal, "aple", "Apple, raw");
                ((EntryModelTime)meal.First()).MealTime = new TimeSpan(12, 30, 0);
                Assert.Equal(new TimeSpan(12, 30, 0), TestApp.Storage.GetPeriodTime(DateTime.Today, Period.Lunch));

                TestApp.Run(0.6);
                meal.EditEntryCommand.Execute(meal.OfType<EntryModelFoodItem>().Single());
                var item = app.PageModel<FoodItemPageModel>();
                // The apple opens at 1 medium with 95. Choosing 1 cup rescales it to 65, and the
                // value is then overwritten with 52.
                Assert.Equal(("1 medium", "95"), (item.SelectedServingSize.Caption, item.FoodItemNutritionsList[0].ValueString));
                item.SelectServingSizeCommand.Execute(item.ServingSizesList.First(s => s.Caption == "1 cup"));
                Assert.Equal(("1 cup", "65"), (item.SelectedServingSize.Caption, item.FoodItemNutritionsList[0].ValueString));
                item.FoodItemNutritionsList[0].Value = 52;
                item.DoneCommand.Execute(null);
                app.PageModel<PhoneMealContainerPageModel>();
                // The meal and day totals both become 52, as no calorie goal is set in this test.
                Assert.True(TestApp.RunUntil(() => meal.PeriodNumber == "52" && today.CurrentHeader.DayNumber == "52"));
                Assert.Equal("1 cup", meal.OfType<EntryModelFoodItem>().Single().Amount);

                TestApp.Run(0.6);
                meal.EditEntryCommand.Execute(meal.OfType<EntryModelFoodItem>().Single());
                item = app.PageModel<FoodItemPageModel>();
                TestApp.Run(0.6);
                item.DeleteCommand.Execute(null);
                Assert.True(TestApp.RunUntil(() => FormsPlatform.Alerts.Count > 0));
                // Answers yes to the delete confirmation. The meal then empties, the day returns
                // to 0, and storage holds no lunch entry.
                FormsPlatform.Alerts.Last().SetResult(true);
                app.PageModel<PhoneMealContainerPageModel>();
                Assert.True(TestApp.RunUntil(() => meal.Count == 0 && today.CurrentHeader.DayNumber == "0"));
                Assert.Empty(TestApp.Storage.GetPeriodEntries(DateTime.Today, Period.Lunch));
            }
        }

        [Fact]
        public void NoteIsAddedFromSearchShownAndClearedByAnEmptyText()
        {
            using (var app = new TestApp())
            {
                var meal = SelectedMeal(ShowMeal(app, Period.Lunch));
                var search = OpenSearch(app, meal);
                // The add-note row sits in the first group and opens the editor popup.
                search.ItemSelectedCommand.Execute(search.GroupedItems.First().OfType<SelectableFoodItemAddNoteModel>().Single());
                var editor = Popup(app.CurrentPage);
                editor.EditorText = "With tea";
                editor.CloseDialogCommand.Execute(null);
                app.PageModel<PhoneMealContainerPageModel>();
                Assert.True(TestApp.RunUntil(() => meal.OfType<EntryModelNote>().Any()));
                Assert.Equal("With tea", meal.OfType<EntryModelNote>().Single().Note);

                meal.EditEntryCommand.Execute(meal.OfType<EntryModelNote>().Single());
                editor = Popup(app.CurrentPage);
                Assert.Equal("With tea", editor.EditorText);
                // Clearing the text and closing the editor removes the note from the meal and from
                // storage, and closes the popup.
                editor.EditorText = "";
                editor.CloseDialogCommand.Execute(null);
                Assert.True(TestApp.RunUntil(() => meal.Count == 0));
                Assert.Null(TestApp.Storage.GetPeriodNote(DateTime.Today, Period.Lunch));
                Assert.Null(Popup(app.CurrentPage));
            }
        }
    }
}
