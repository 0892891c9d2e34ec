/*
 * Drives the recipe screens through the app's page models: it opens the Recipes menu item, builds
 * a recipe from searched ingredients, saves it with the page's Done handler, and checks the list,
 * the stored recipes and the meals that use the recipe. OpenList, NewFruitSalad and Done are
 * shared steps that other test classes can call. Each step expects the previous one to have left
 * its page on screen. The 0.6 s pauses before commands outlast the app's 500 ms double-event
 * guard, which would otherwise drop a command that comes too soon after the last.
 */
using System;
using System.Linq;
using FoodJournal.Framework;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Models;
using FoodJournal.Host;
using FoodJournal.Messages;
using FoodJournal.Models;
using FoodJournal.PageModels.Recipes;
using FoodJournal.PageModels.Today;
using FoodJournal.Pages.Recipes;
using Xunit;

namespace FoodJournal.Tests
{
    public class RecipeTests
    {
        internal static RecipeListPageModel OpenList(TestApp app)
        {
            app.PageModel<PhoneMealContainerPageModel>();
            // Menu index 5 is Recipes in the order StartTests checks. Waiting for Today first
            // makes sure the app has finished starting.
            return app.OpenMenu<RecipeListPageModel>(5);
        }

        // A new recipe from the list's Add: apple and banana, yield 2 servings, not yet saved.
        internal static RecipePageModel NewFruitSalad(TestApp app, RecipeListPageModel list)
        {
            TestApp.Run(0.6);
            list.AddEntryCommand.Execute(null);
            var recipe = app.PageModel<RecipePageModel>();
            // The misspelled query still has to list the raw apple. After each pick the recipe
            // page must be back, with the new row last, before the next ingredient is added.
            foreach (var (query, caption) in new[] { ("aple", "Apple, raw"), ("banana", "Banana, raw") })
            {
                TestApp.Run(0.6);
                recipe.AddIngredientCommand.Execute(null);
                var search = app.PageModel<SearchPageModel>();
                search.SearchItemSelectedCommand.Execute(TodayTests.Find(search, query, caption));
                app.PageModel<RecipePageModel>();
                Assert.True(TestApp.RunUntil(() => recipe.Ingredients.Count > 0 && recipe.Ingredients.Last().Entry.Text == caption));
            }
            recipe.Yield = "2 servings";
            return recipe;
        }

        /// <summary>
        /// Calls the page's own Done handler rather than a page-model command, after a short pause
        /// to let the previous navigation settle.
        /// </summary>
        internal static void Done(TestApp app)
        {
            TestApp.Run(0.3);
            ((RecipePage)app.CurrentPage).DoneClicked();
        }

        [Fact]
        public void RecipeWithTwoIngredientsEditedHasItsNutritionPerServingAndPer100Gram()
        {
            using (var app = new TestApp())
            {
                var list = OpenList(app);
                var recipe = NewFruitSalad(app, list);
                recipe.Name = "Fruit salad";
                // Totals cover the whole yield: 2 servings weigh 300 g, and the first nutrition
                // row shows 200.
                Assert.Equal(("per 2 servings (300 g)", "200"), (recipe.WeightPerCaption, recipe.FoodItemNutritionsList[0].ValueString));
                recipe.SelectNutritionViewCommand.Execute("true");
                // The per-100 g view rescales: 200 / 300 g × 100 = 66.7, shown as 67.
                Assert.Equal("67", recipe.FoodItemNutritionsList[0].ValueString);
                TestApp.Run(0.6);
                recipe.EditIngredientCommand.Execute(recipe.Ingredients[0]);
                var item = app.PageModel<FoodItemPageModel>();
                // Switching the apple to 1 cup lowers the recipe weight, so waiting for Gram to
                // leave 300 shows the edit has been applied.
                item.SelectServingSizeCommand.Execute(item.ServingSizesList.First(s => s.Caption == "1 cup"));
                item.DoneCommand.Execute(null);
                app.PageModel<RecipePageModel>();
                Assert.True(TestApp.RunUntil(() => recipe.Gram != 300));
                // Per 100 g after the edit: 170 / 243 × 100 = 69.96, shown as 70.
                Assert.Equal("70", recipe.FoodItemNutritionsList[0].ValueString);
                recipe.SelectNutritionViewCommand.Execute("false");
                // Back in the whole-yield view, 300 g has become 243 g and 200 has become 170. The
                // drop of 30 matches the apple going from 95 (1 medium) to 65 (1 cup) in
                // TodayTests.
                Assert.Equal(("per 2 servings (243 g)", "170"), (recipe.WeightPerCaption, recipe.FoodItemNutritionsList[0].ValueString));
                Done(app);
                app.PageModel<RecipeListPageModel>();
                var row = list.Items.Single();
                Assert.Equal(("Fruit salad", "2 servings", "170"), (row.Caption, row.Amount, row.OnePropertyAmount));
                // Saving a recipe writes no journal entry: nothing is stored for the default date
                // with Period.None.
                Assert.Empty(TestApp.Storage.GetPeriodEntries(default(DateTime), Period.None));
            }
        }

        [Fact]
        public void AnIngredientWithoutAWeightIsKeptInTheRecipe()
        {
            using (var app = new TestApp())
            {
                var recipe = NewFruitSalad(app, OpenList(app));
                var pie = new FoodItem("Pie");
                pie.ServingSizes.Add("1 slice");
                // Pie has a serving size but no weight. ReverseInit still adds it as a third
                // ingredient, while the weight caption stays at 300 g.
                recipe.ReverseInit(new Entry(DateTime.Today, Period.None, pie));
                Assert.Equal(new[] { "Apple, raw", "Banana, raw", "Pie" }, recipe.Recipe.Ingredients.Select(i => i.Text));
                Assert.Equal("per 2 servings (300 g)", recipe.WeightPerCaption);
            }
        }

        [Fact]
        public void SavedRecipeIsUsedInAMealRenamedAndSoftDeleted()
        {
            using (var app = new TestApp())
            {
                var list = OpenList(app);
                NewFruitSalad(app, list).Name = "Fruit salad";
                Done(app);
                app.PageModel<RecipeListPageModel>();
                TestApp.Run(0.6);
                // Menu item 0 is Today, where the saved recipe is searched for as a food and added
                // to dinner.
                NavigationMessage.Send(NavigationMessage.Message.SelectMenuItem, AppNavigation.AllMenuItems[0]);
                var meal = TodayTests.SelectedMeal(TodayTests.ShowMeal(app, Period.Dinner));
                var entry = TodayTests.AddFood(app, meal, "fruit", "Fruit salad");
                // A recipe logged as food takes its yield as the amount, and its whole-yield
                // value, 200, becomes the meal total.
                Assert.Equal(("2 servings", "200"), (entry.Amount, meal.PeriodNumber));

                list = OpenList(app);
                TestApp.Run(0.6);
                list.EditEntryCommand.Execute(list.Items.Single());
                var recipe = app.PageModel<RecipePageModel>();
                recipe.Name = "Fruit bowl";
                // The rename reaches the list while the recipe page is still open, before any
                // Done.
                Assert.True(TestApp.RunUntil(() => list.Items.Single().Caption == "Fruit bowl"));
                TestApp.Run(0.6);
                recipe.DeleteCommand.Execute(null);
                Assert.True(TestApp.RunUntil(() => FormsPlatform.Alerts.Count > 0));
                // Answers yes to the delete confirmation.
                FormsPlatform.Alerts.Last().SetResult(true);
                app.PageModel<RecipeListPageModel>();
                Assert.False(list.HasEntries);
                // The delete is soft: the repository still holds the recipe with its new name and
                // IsDeleted set, while the list shows nothing.
                var stored = IOCContainer.Resolve<IDataRepository>().LoadRecipes().Single();
                Assert.Equal(("Fruit bowl", true), (stored.Text, stored.IsDeleted));
            }
        }

        [Fact]
        public void RecipeWithoutANameIsRefusedByThePage()
        {
            using (var app = new TestApp())
            {
                var recipe = NewFruitSalad(app, OpenList(app));
                Done(app);
                TestApp.Run(0.5);
                // Without a name, Done keeps the same page model on screen with validation
                // messages, and no recipe is stored.
                Assert.Same(recipe, app.PageModel<RecipePageModel>());
                Assert.NotNull(recipe.PageValidation.ValidationErrorMessages);
                Assert.Empty(TestApp.Storage.AllRecipes());
            }
        }
    }
}
