/*
 * Checks app rules by calling services and TestApp.Storage directly, without pages or taps: how
 * the variation pattern sets locks and levels, how workouts enter day totals, when reminders are
 * scheduled, which meal is current at a given hour, and how product prices are resolved and
 * converted. Each test except the meal test runs inside its own TestApp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FoodJournal.BL.Monetization;
using FoodJournal.BL.Store;
using FoodJournal.BL.UserInteraction;
using FoodJournal.BL.Utils;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Host;
using FoodJournal.PageModels;
using Xunit;

namespace FoodJournal.Tests
{
    public class BusinessRuleTests
    {
        [Fact]
        public void VariationPatternSetsTheDaysLevelsAndLocks()
        {
            using (new TestApp())
            {
                var stats = TestApp.Storage.AppStats;
                // The same pattern is applied on different days: one day after install it is
                // expected to give LockedBottom 5, lock response 2, banner level 0, locked IDs 0
                // to 4 and video locks. Three days after install, with PriceOptions "YOF" and a
                // goal age of 20, it gives LockedBottom 2, response 3 and only ID 0 locked.
                stats.Variations = "1,1,Test|LockedBottom=35,2|LockResponse=12,3|BannerLevel=2";
                stats.InstallDate = DateTime.Today.AddDays(-1);
                stats.MinLockedBottom = 1;
                VariationService.Instance.ApplyVariation();
                Assert.Equal((5, 2, 0), (stats.LockedBottom, stats.CurrentLockResponse, stats.CurrentBannerLevel));
                // LockedIDs is sorted before comparison, so the check does not depend on its
                // order.
                Assert.Equal("01234", new string(StaticSettings.LockedIDs.OrderBy(c => c).ToArray()));
                Assert.True(StaticSettings.LockVideoMode);

                stats.InstallDate = DateTime.Today.AddDays(-3);
                stats.PriceOptions = "YOF";
                TestApp.Storage.UserSettings.AgeWhenGoalsSet = 20;
                VariationService.Instance.ApplyVariation();
                Assert.Equal((2, 3), (stats.LockedBottom, stats.CurrentLockResponse));
                Assert.Equal("0", new string(StaticSettings.LockedIDs.ToArray()));

                // Premium clears every lock and the lock response, whatever the pattern says.
                stats.IsPremium = true;
                VariationService.Instance.ApplyVariation();
                Assert.Empty(StaticSettings.LockedIDs);
                Assert.Equal(0, stats.CurrentLockResponse);
            }
        }

        [Fact]
        public void DayTotalsSubtractTheDaysWorkouts()
        {
            using (new TestApp())
            {
                var day = DateTime.Today;
                var apple = new FoodItem("Apple");
                // "EC52" gives the apple 52 calories, which is the Lunch value checked below.
                apple.Nutrition.Read("EC52");
                TestApp.Storage.AddEntry(new Entry(day, Period.Lunch, apple));
                TestApp.Storage.UpsertWorkout(new Workout("Walking") { Date = day, Calories = 30 });
                // 52 eaten minus the 30 burned in the workout gives 22, compared to 3 decimal
                // places. In kilojoules that is 22 / 0.239005736, about 92.05, compared to 1
                // decimal place.
                Assert.Equal(22f, TestApp.Storage.GetPropertyTotal(day, NutritionPoint.Calories).Total, 3);
                Assert.Equal(22f / 0.239005736f, TestApp.Storage.GetPropertyTotal(day, NutritionPoint.KiloJoule).Total, 1);
                Assert.Equal(-30f, TestApp.Storage.GetPeriodPropertyValue(day, Period.Exercise, NutritionPoint.Calories).Total);
                Assert.Equal(52f, TestApp.Storage.GetPeriodPropertyValue(day, Period.Lunch, NutritionPoint.Calories).Total);
            }
        }

        [Fact]
        public void RemindersLessThanTwoHoursAwayMoveToTomorrow()
        {
            using (new TestApp())
            {
                var now = DateTime.Now;
                // Reminders at +1 h, +3 h and −5 min are checked, and the +5 h one is not, so only
                // three are scheduled. The +1 h and −5 min reminders fall within two hours of now
                // and must land tomorrow, while +3 h stays today.
                var times = new[] { now.AddHours(1).TimeOfDay, now.AddHours(3).TimeOfDay, now.AddMinutes(-5).TimeOfDay };
                TestApp.Storage.UserSettings.Reminders = times.Select(t => new ReminderData { Time = t, Checked = true })
                    .Concat(new[] { new ReminderData { Time = now.AddHours(5).TimeOfDay, Checked = false } }).ToList();
                Assert.True(ReminderService.UpdateReminders());
                var scheduled = NotificationService.Scheduled;
                Assert.Equal(3, scheduled.Count);
                for (int i = 0; i < 3; i++)
                {
                    // Only the time of day down to whole seconds is compared, because a reminder
                    // moved to tomorrow keeps its clock time. The test expects Scheduled to be in
                    // the order of the reminders.
                    Assert.Equal(new TimeSpan(times[i].Hours, times[i].Minutes, times[i].Seconds), new TimeSpan(scheduled[i].time.Hour, scheduled[i].time.Minute, scheduled[i].time.Second));
                    Assert.InRange(scheduled[i].time, now.AddHours(2).AddSeconds(-1), now.AddDays(1).AddHours(2));
                }
            }
        }

        [Fact]
        public void TheCurrentMealFollowsTheHourAndTheChosenMeals()
        {
            // 00:30 is a Snack with the default meals, and SnackMidnight once that meal is added.
            // 08:30 is Breakfast.
            var night = DateTime.Today.AddMinutes(30);
            Assert.Equal(Period.Snack, UserSettingsUtils.DefaultPeriods.GetCurrentPeriod(night));
            Assert.Equal(Period.SnackMidnight, UserSettingsUtils.DefaultPeriods.Concat(new[] { Period.SnackMidnight }).ToList().GetCurrentPeriod(night));
            Assert.Equal(Period.Breakfast, UserSettingsUtils.DefaultPeriods.GetCurrentPeriod(night.AddHours(8)));
        }

        [Fact]
        public void PricesFallBackFromTheStoreToTheCachedListToTheProductTier()
        {
            using (new TestApp())
            {
                var store = StoreInfo.Instance;
                store.RefreshAvailableProducts();
                // RefreshAvailableProducts fills the cached product list only after some app
                // running, so the test polls for it.
                Assert.True(TestApp.RunUntil(() => TestApp.Storage.AppStats.AvailableStoreProducts != null));
                Assert.Equal("subscription_q10", store.Product1);
                Assert.Equal("$9.99", store.ProductLocalPrice(store.Product1));
                // Replacing the cached list changes the price reported for the same product from
                // "$9.99" to "12,00 €".
                TestApp.Storage.AppStats.AvailableStoreProducts = new List<StoreProduct> { new StoreProduct(store.Product1, "12,00 €", null, false, null) };
                Assert.Equal("12,00 €", store.ProductLocalPrice(store.Product1));
                Assert.Equal((8, 0), (Pricing.FreeDays("subscription_i_q6_f8"), Pricing.FreeDays("premium_p24")));
                // Weekly to monthly multiplies by four ($9.99 → $39.96, $5 → $20), and monthly to
                // weekly divides by four ($1.00 → 25¢).
                Assert.Equal(("$39.96", "$20", "25¢"), (PaidFoodItemPopupPageModel.PerMonthPrice(StoreInfo.ProductClass.Weekly, "$9.99"),
                    PaidFoodItemPopupPageModel.PerMonthPrice(StoreInfo.ProductClass.Weekly, "$5"), PaidFoodItemPopupPageModel.PerWeekPrice(StoreInfo.ProductClass.Monthly, "$1.00")));
            }
        }
    }
}
