/*
 * Wraps local storage calls for meal data in tasks so reads and writes run off the caller's
 * thread. Period entries go through an in-memory cache keyed by date and period. The cache holds
 * the load tasks themselves, so repeated or overlapping requests for one pair share a single load.
 * Each entry request also warms the cache with the same period on the two preceding days.
 */
using FoodJournal.BL.Utils;
using FoodJournal.Framework;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Structs;
using FoodJournal.Framework.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FoodJournal.BL.Repositories {
    public class MealRepository : IMealRepository {
        /// <summary>
        /// Number of days before the requested date whose entries for the same period are
        /// preloaded.
        /// </summary>
        private const int DayOffsetsToCache = 2;
        /// <summary>
        /// Capacity passed to the entry cache, counted in date and period pairs.
        /// </summary>
        private const int LruCapacity = 28;

        private ILocalStorage localStorage;
        private ISessionService session;
        /// <summary>
        /// Stores tasks rather than lists, so a caller may receive a load that is still in
        /// progress.
        /// </summary>
        private LruCache<DatePeriodPair, Task<List<Entry>>> entryCache;

        public MealRepository(ILocalStorage localStorage, ISessionService session) {
            this.localStorage = localStorage;
            this.session = session;
            this.entryCache = new LruCache<DatePeriodPair, Task<List<Entry>>>(LruCapacity);
        }

        public Task<List<Period>> GetDatePeriods(DateTime date) {
            return Task.Run(() => {
                return UserSettingsUtils.SortPeriods(localStorage.GetDatePeriods(date));
            });
        }

        public Task<bool> PeriodHasData(DateTime date, Period period) {
            return Task.Run(() => {
                return localStorage.PeriodHasData(date, period);
            });
        }

        public Task<SingleIfTotal> GetPropertyTotal(DateTime date, NutritionPoint nutritionPoint) {
            return Task.Run(() => {
                return localStorage.GetPropertyTotal(date, nutritionPoint);
            });
        }

        public Task<List<SearchResult>> GetRecentFoodItems(Period period) {
            return Task.Run(() => {
                return localStorage.GetRecentFoodItems(period).ToList();
            });
        }

        public Task<IEnumerable<Recipe>> GetAllRecipes() {
            return Task.Run(() => {
                return localStorage.AllRecipes();
            });
        }

        public Task UpsertRecipe(Recipe recipe) {
            return Task.Run(() => {
                localStorage.UpsertRecipe(recipe);
            });
        }

        public Task AddEntry(Entry entry) {
            return Task.Run(() => {
                localStorage.AddEntry(entry);
            });
        }

        public Task<List<Entry>> GetPeriodEntries(DateTime date, Period period, bool useCache) {
            // Preload preceding dates if needed, but make sure we don't hit them again
            DatePeriodPair current = new DatePeriodPair(date, period);
            // With a requested date of the 10th, the loop below visits the 8th, 9th and 10th and
            // skips the 10th, because it matches current.Date.
            date = date.AddDays(-DayOffsetsToCache);
            for (int offset = 0; offset < DayOffsetsToCache + 1; ++offset) {
                var newDate = date.AddDays(offset);
                if (newDate != current.Date) {
                    var pair = new DatePeriodPair(newDate, period);
                    // A preceding day is reloaded when it is absent from this cache or when
                    // storage does not report the date as cached.
                    if (!entryCache.ContainsKey(pair) || !localStorage.HasDateCached(newDate)) {
                        entryCache.Insert(pair, LoadSinglePeriod(newDate, period));
                    }
                }
            }

            // Add in current range, check if we need to re-insert
            if (useCache) {
                if (!entryCache.ContainsKey(current)) {
                    entryCache.Insert(current, LoadSinglePeriod(current.Date, current.Period));
                }
            } else {
                // Without the cache flag the current pair is always reloaded, replacing any
                // earlier task stored under that key.
                entryCache.Insert(current, LoadSinglePeriod(current.Date, current.Period));
            }

            // Returns the cached task, so callers asking for the same pair receive the same task
            // object.
            return entryCache.GetItem(current);
        }

        /// <summary>
        /// When storage already holds the date, the read runs synchronously and the task is
        /// complete on return; otherwise the read moves to a pool thread.
        /// </summary>
        private async Task<List<Entry>> LoadSinglePeriod(DateTime date, Period period) {
            if (localStorage.HasDateCached(date)) {
                return localStorage.GetPeriodEntries(date, period);
            }
            return await Task.Run(() => {
                return localStorage.GetPeriodEntries(date, period);
            });
        }

        /// <summary>
        /// Cache key combining a date, with its time of day included, and a period.
        /// </summary>
        private struct DatePeriodPair {
            private DateTime date;
            private Period period;

            public DatePeriodPair(DateTime date, Period period) {
                this.date = date;
                this.period = period;
            }

            public DateTime Date {
                get { return date; }
            }

            public Period Period {
                get { return period; }
            }
        }
    }
}
