/*
 * Integration tests of the food-data repository. Each test opens a TestApp inside a using block
 * and resolves IDataRepository through IOCContainer. They check misspelt search, common foods per
 * meal, saving and reloading a day, the premium full-database download and the consistency check
 * on stored documents. The download test runs FoodDatabaseService on a background task while
 * TestApp.RunUntil keeps the app running until that task completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FoodJournal.Framework;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Models;
using Xunit;

namespace FoodJournal.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Resolved on every access rather than cached, so each test uses the repository registered
        /// by its own TestApp.
        /// </summary>
        static IDataRepository Repository => IOCContainer.Resolve<IDataRepository>();

        [Fact]
        public void MisspeltQueryFindsTheShippedApple()
        {
            using (new TestApp())
            {
                // "aple" lacks a letter, so the expected hit shows that the search tolerates
                // misspelling; First throws if the shipped row is not among the hits.
                var hits = Repository.SearchFoodItems(Repository.GetSearchTerms("aple")).ToList();
                var apple = hits.First(h => h.Text == "Apple, raw");
                Assert.Equal(52f, apple.Load().Nutrition.GetValue(NutritionPoint.Calories));
                // IsNew false marks the item as coming from the shipped database rather than being
                // created by the user.
                Assert.False(apple.IsNew);
            }
        }

        [Fact]
        public void CommonFoodsDifferPerMeal()
        {
            using (new TestApp())
            {
                var breakfast = Repository.GetCommonFoodItems(Period.Breakfast).Select(r => r.Text).ToList();
                var dinner = Repository.GetCommonFoodItems(Period.Dinner).Select(r => r.Text).ToList();
                Assert.NotEmpty(breakfast);
                Assert.NotEmpty(dinner);
                // The two lists must differ in content or order, since NotEqual compares the
                // sequences element by element.
                Assert.NotEqual(breakfast, dinner);
            }
        }

        [Fact]
        public void SavedDayReadsBackEqual()
        {
            using (new TestApp())
            {
                var date = new DateTime(2026, 5, 1);
                var apple = new FoodItem("Apple") { Image = "apple" };
                apple.ServingSizes.Read("1 medium=182");
                apple.Nutrition.Read("EC52|TF0.17");
                var entry = new Entry(date, Period.Lunch, apple) { Picture = "Entry_Apple_1.jpg" };
                // A scale of 2 on "1 medium" is expected to read back as a total amount of "2
                // medium".
                entry.SetAmountAndScale("1 medium", 2);
                var day = new DateData(date);
                day.SetPeriod(new PeriodData(Period.Lunch, new TimeSpan(12, 30, 0), "at work", new List<Entry> { entry }, DateTime.Now));
                // Only the periods in the list are saved, so Lunch must be named here for LoadDate
                // to find it.
                Repository.SaveDate(day, new List<Period> { Period.Lunch });

                var lunch = Repository.LoadDate(date).GetPeriodIfData(Period.Lunch);
                var read = lunch.Entries.Single();
                Assert.Equal(("at work", new TimeSpan(12, 30, 0)), (lunch.Note, lunch.Time));
                Assert.Equal(("Apple", "2 medium", "Entry_Apple_1.jpg", "apple"), (read.Text, read.TotalAmount.ToString(false), read.Picture, read.Item.Image));
                // Comparing the computed calories checks that serving sizes and nutrition survive
                // the round trip, not just the text fields.
                Assert.Equal(entry.GetPropertyValue(NutritionPoint.Calories), read.GetPropertyValue(NutritionPoint.Calories));
            }
        }

        [Fact]
        public void PremiumUserGetsTheFullDatabaseFromTheServer()
        {
            using (var app = new TestApp())
            {
                var full = System.IO.Path.Combine(app.Folder, "Foods", "fooddb-en.mdb");
                // The full database must start absent, so the later Exists check proves that the
                // download wrote it.
                Assert.False(System.IO.File.Exists(full));
                const string fullOnly = "Cheese, mozzarella, whole milk";
                Assert.DoesNotContain(Repository.SearchFoodItems(Repository.GetSearchTerms("mozzarella")), h => h.Text == fullOnly);
                TestApp.Storage.AppStats.IsPremium = true;
                var served = System.IO.Path.Combine(app.Folder, "server", "db", "fooddb-en.mdb");
                var good = System.IO.File.ReadAllBytes(served);
                // Replacing the served file with plain text makes the first download fail: its
                // result is false and InstalledDBVersion stays -1.
                System.IO.File.WriteAllText(served, "damaged");
                var download = System.Threading.Tasks.Task.Run(FoodJournal.BL.Database.FoodDatabaseService.DownloadDatabase);
                // DownloadDatabase runs off the main thread. RunUntil keeps the app loop going
                // until the task ends, and the Assert.True expects it to report that the condition
                // was met.
                Assert.True(TestApp.RunUntil(() => download.IsCompleted) && !download.Result);
                Assert.Equal(-1, TestApp.Storage.AppStats.InstalledDBVersion);
                // With the good bytes back, a second download of the same file succeeds, so a
                // failed attempt does not block a retry.
                System.IO.File.WriteAllBytes(served, good);
                download = System.Threading.Tasks.Task.Run(FoodJournal.BL.Database.FoodDatabaseService.DownloadDatabase);
                Assert.True(TestApp.RunUntil(() => download.IsCompleted) && download.Result);
                Assert.True(System.IO.File.Exists(full));
                Assert.True(FoodJournal.Database.V3.FoodDatabase.Instance.IsFullDB);
                var hit = Repository.SearchFoodItems(Repository.GetSearchTerms("mozzarella")).First(h => h.Text == fullOnly);
                // The saturated-fat value checks that the item comes from the full database; the
                // search before the download could not find it.
                Assert.Equal(13.152f, hit.Load().Nutrition.GetValue(NutritionPoint.SaturatedFat));
            }
        }

        [Fact]
        public void DamagedDocumentsAreRefused()
        {
            using (new TestApp())
            {
                // Truncated or non-XML content is refused for any key, including a day document
                // cut off inside its key attribute.
                Assert.False(Repository.IsDataFileConsistent(null, "UserSettings-All", "<UserSettings"));
                Assert.False(Repository.IsDataFileConsistent(null, "AppStats-All", "not xml"));
                Assert.False(Repository.IsDataFileConsistent(null, "Day-2026-05-01", "<Date key=\"2026"));
                // The same well-formed day document is refused when the first argument is "Other"
                // but accepted when it is null.
                Assert.False(Repository.IsDataFileConsistent("Other", "Day-2026-05-01", "<Date key=\"2026-05-01\" />"));
                Assert.True(Repository.IsDataFileConsistent(null, "Day-2026-05-01", "<Date key=\"2026-05-01\" />"));
            }
        }
    }
}
