/*
 * Keeps an in-memory cache in front of an IDataRepository for the food journal: per-day meal data,
 * recent food items, weights, workouts, recipes, settings, app stats and daily stats. Each
 * collection is loaded lazily on first use and held in a field until a reset or a sync clears it.
 * Each change is written back through the repository at once. Adding, updating or deleting a food
 * entry saves that day's file and then refreshes the recent-items index, which feeds recent lists
 * and search. UpdateFile takes files from a full sync, writes them and drops the matching caches
 * so the next read reloads them.
 */
using FoodJournal.BL.Utils;
using FoodJournal.Database;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using FoodJournal.Framework.Structs;
using FoodJournal.Messages;

namespace FoodJournal.BL
{
    /// <summary>
    /// Fields left null mean "not loaded yet"; every reader checks for null and loads from the
    /// repository before using the list.
    /// </summary>
    public class LocalStorage : BLService, ILocalStorage
    {
        /// <summary>
        /// Static, so one lock is shared by all instances; it guards settings, app stats and
        /// _statCache. Monitor locks are re-entrant, so SaveAppStats can read the AppStats property
        /// inside the lock without deadlocking.
        /// </summary>
        private readonly static object StatLock = new object();
        private readonly IDataRepository _dataRepository;
        private UserSettings _userSettings;
        private AppStats _appStats;
        private RecentItemData _recentItemData;
        private List<WeightMeasurement> _weightMeasurements;
        private List<Workout> _workouts;
        private List<Recipe> _recipes;
        
        public LocalStorage(IDataRepository dataRepository)
        {
            _dataRepository = dataRepository;
        }

        /// <summary>
        /// Clears only per-user journal data, so the next read reloads it from the repository.
        /// Settings, app stats and the stats cache are kept.
        /// </summary>
        public void ResetAfterLogOut()
        {
            _dateCache.Clear();
            _recentItemData = null;
            _weightMeasurements = null;
            _workouts = null;
            _recipes = null;
        }

        #region UserSettings

        /// <summary>
        /// Returns the cached settings, or loads them under StatLock; a missing settings file
        /// yields a new default UserSettings.
        /// </summary>
        public UserSettings UserSettings => _userSettings ?? GetUserSettings();

        #endregion

        #region AppStats

        public AppStats AppStats => _appStats ?? GetAppStats();

        #endregion

        #region Data cache

        /// <summary>
        /// Keyed by the exact DateTime passed in, so callers must use midnight-only dates or the
        /// same day is cached under two keys.
        /// </summary>
        private readonly ConcurrentDictionary<DateTime, DateData> _dateCache = new ConcurrentDictionary<DateTime, DateData>();

        /// <summary>
        /// A plain Dictionary, not concurrent, because it is only read or written while StatLock is
        /// held.
        /// </summary>
        private Dictionary<DateTime, Stats> _statCache = new Dictionary<DateTime, Stats>();

        /// <summary>
        /// Also sets how far back RebuildRecentFoodItems scans: offsets 30 down to 0, which is 31
        /// days.
        /// </summary>
        public const int MaxCacheDays = 30;
        public const int PeriodCount = 9;

        #endregion

        #region Data access

        public TimeSpan GetPeriodTime(DateTime date, Period period)
        {
            return GetDayObject(date).GetPeriodOrCreate(period).Time;
        }

        /// <summary>
        /// Mutates the cached day object and then writes the whole day straight away; the setters
        /// below and the entry methods follow the same pattern.
        /// </summary>
        public void SetPeriodTime(DateTime date, Period period, TimeSpan time)
        {
            GetDayObject(date).GetPeriodOrCreate(period).Time = time;
            SaveDate(date);
        }

        public string GetPeriodNote(DateTime date, Period period)
        {
            return GetDayObject(date).GetPeriodOrCreate(period).Note;
        }

        public void SetPeriodNote(DateTime date, Period period, string note)
        {
            GetDayObject(date).GetPeriodOrCreate(period).Note = note;
            SaveDate(date);
        }

        /// <summary>
        /// Walks every Period value except the first in enum order, and keeps a period if the user
        /// selected it or if it already holds data. A meal that is no longer selected still shows
        /// on days where it was logged.
        /// </summary>
        public List<Period> GetDatePeriods(DateTime date)
        {
            var cache = GetDayObject(date);
            return EnumUtils.GetAllEnumValuesExceptFirst<Period>()
                .Where(p => UserSettings.SelectedMeals.Contains(p) || cache.GetPeriodIfData(p) != null)
                .ToList();
        }

        public List<Entry> GetPeriodEntries(DateTime date, Period period)
        {
            return GetDayObject(date).GetPeriodOrCreate(period).Entries;
        }

        /// <summary>
        /// Checks the cache only; unlike the other readers, it never loads from the repository.
        /// </summary>
        public bool HasDateCached(DateTime date)
        {
            return _dateCache.ContainsKey(date);
        }

        public bool PeriodHasData(DateTime date, Period period)
        {
            return GetDayObject(date).GetPeriodIfData(period, true) != null;
        }

        /// <summary>
        /// Sums the property over all entries of all periods with data, then subtracts workout burn
        /// for energy properties. Example: entries totalling 1800 calories and one 300-calorie
        /// workout give 1800 + (-300) = 1500. For kilojoules, each workout's calories are divided
        /// by Conversion.kCalPerKj before being subtracted.
        /// </summary>
        public SingleIfTotal GetPropertyTotal(DateTime date, NutritionPoint property)
        {
            var cache = GetDayObject(date);
            SingleIfTotal value = (SingleIfTotal)0;
            foreach (Period p in EnumUtils.GetAllEnumValuesExceptFirst<Period>())
            {
                var periodData = cache.GetPeriodIfData(p);
                if (periodData != null)
                {
                    foreach (var entry in periodData.Entries)
                    {
                        value += entry.GetPropertyValue(property);
                    }
                }
            }

            // Add workouts
            if (property == NutritionPoint.Calories)
            {
                foreach (var entry in GetDateWorkouts(date))
                {
                    value += -entry.Calories;
                }
            }
            if (property == NutritionPoint.KiloJoule)
            {
                foreach (var entry in GetDateWorkouts(date))
                {
                    value += -entry.Calories / Conversion.kCalPerKj;
                }
            }

            return value;
        }

        /// <summary>
        /// The Exercise period has no food entries here; its value comes only from that day's
        /// workouts, negated. Other properties give zero for Exercise.
        /// </summary>
        public SingleIfTotal GetPeriodPropertyValue(DateTime date, Period period, NutritionPoint property)
        {
            var value = (SingleIfTotal)0;
            if (period == Period.Exercise)
            {
                if (property == NutritionPoint.Calories)
                {
                    foreach (var entry in GetDateWorkouts(date))
                    {
                        value += -entry.Calories;
                    }
                }
                if (property == NutritionPoint.KiloJoule)
                {
                    foreach (var entry in GetDateWorkouts(date))
                    {
                        value += -entry.Calories / Conversion.kCalPerKj;
                    }
                }
            }
            else
            {
                var periodData = GetDayObject(date).GetPeriodIfData(period);
                if (periodData != null)
                {
                    foreach (var entry in periodData.Entries)
                    {
                        value += entry.GetPropertyValue(property);
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Cache first; on a miss, loads the day from the repository and caches it. If loading
        /// throws, the warning is logged, nothing is cached and null is returned, so the next call
        /// tries again.
        /// </summary>
        private DateData GetDayObject(DateTime date)
        {
            DateData cache;
            if (_dateCache.TryGetValue(date, out cache))
            {
                return cache;
            }

            try
            {
                cache = _dataRepository.LoadDate(date);
                _dateCache.TryAdd(date, cache);
            }
            catch (Exception e)
            {
                Logger.Warning(e, nameof(GetDayObject));
            }
            return cache;
        }

        /// <summary>
        /// Re-fetches the cached day object and saves it together with the selected meals.
        /// </summary>
        private void SaveDate(DateTime date)
        {
            _dataRepository.SaveDate(GetDayObject(date), UserSettings.SelectedMeals);
        }

        public string GetDateXML(DateTime date)
        {
            return _dataRepository.GetXmlForDate(GetDayObject(date), UserSettings.SelectedMeals);
        }

        #endregion

        #region Recent food items

        /// <summary>
        /// Builds a fresh recent-items index from today and the 30 days before it, then saves it.
        /// Returns how many entries were fed in. As a side effect, every scanned day is loaded into
        /// _dateCache.
        /// </summary>
        public int RebuildRecentFoodItems()
        {
            int totalEntries = 0;
            Session.RecordMilestoneEvent("Rebuilding Recent Food Items");
            _recentItemData = new RecentItemData();
            // Counts down so days are fed oldest first: offset 30 is 30 days ago, offset 0 is
            // today.
            for (var dayOffset = MaxCacheDays; dayOffset >= 0; dayOffset--)
            {
                DateTime date = DateTime.Now.Date.AddDays(-dayOffset);
                DateData data = GetDayObject(date);
                foreach (Period period in UserSettingsUtils.AllPeriods)
                {
                    var periodData = data.GetPeriodIfData(period);
                    // Empty or entry-less periods are skipped so they add nothing to the index or
                    // the count.
                    if (periodData != null && periodData.Entries != null && periodData.Entries.Count > 0)
                    {
                        _recentItemData.UpdateList(date, period, periodData.Entries);
                        totalEntries += periodData.Entries.Count;
                    }
                }
            }

            _dataRepository.SaveRecentFoodItems(_recentItemData);
            return totalEntries;
        }

        /// <summary>
        /// Three-step fallback: memory, then the saved index, then a full rebuild if neither
        /// exists.
        /// </summary>
        private void LoadRecentFoodItems()
        {
            if (_recentItemData == null)
            {
                _recentItemData = _dataRepository.LoadRecentFoodItems();
            }
            if (_recentItemData == null)
            {
                RebuildRecentFoodItems();
            }
        }

        /// <summary>
        /// Refreshes the index for every visible period of one day. UpdateFile uses it after a
        /// synced day file replaces the cached one.
        /// </summary>
        private void UpdateRecentFoodItems(DateTime date)
        {
            LoadRecentFoodItems();
            bool changed = false;
            foreach (Period period in GetDatePeriods(date))
            {
                var list = GetDayObject(date).GetPeriodOrCreate(period).Entries;
                // Every period is passed to UpdateList, whatever the earlier ones reported.
                changed = _recentItemData.UpdateList(date, period, list) || changed;
            }
            if (changed)
            {
                _dataRepository.SaveRecentFoodItems(_recentItemData);
            }
        }

        /// <summary>
        /// Single-period variant used by the entry methods; the index is saved only when UpdateList
        /// reports a change.
        /// </summary>
        private void UpdateRecentFoodItems(DateTime date, Period period)
        {
            LoadRecentFoodItems();
            var list = GetDayObject(date).GetPeriodOrCreate(period).Entries;

            bool changed = _recentItemData.UpdateList(date, period, list);
            if (changed)
            {
                _dataRepository.SaveRecentFoodItems(_recentItemData);
            }
        }

        /// <summary>
        /// Order matters: the entry goes into the cached list first, so both SaveDate and the index
        /// refresh see it.
        /// </summary>
        public void AddEntry(Entry entry)
        {
            GetDayObject(entry.Date).GetPeriodOrCreate(entry.Period).Entries.Add(entry);
            SaveDate(entry.Date);
            UpdateRecentFoodItems(entry.Date, entry.Period);
        }

        /// <summary>
        /// The entry is expected to be mutated in place already; this only persists its day and
        /// refreshes the index. An entry whose Date or Period was changed is saved under the new
        /// day and period.
        /// </summary>
        public void UpdateEntry(Entry entry)
        {
            SaveDate(entry.Date);
            UpdateRecentFoodItems(entry.Date, entry.Period);
        }

        public void DeleteEntry(Entry entry)
        {
            var list = GetDayObject(entry.Date).GetPeriodOrCreate(entry.Period).Entries;
            // Matches on text using case-insensitive comparison in the current culture, so every
            // entry with the same food name in that period is removed, not just this instance.
            list.RemoveAll(x => String.Compare(x.Text, entry.Text, StringComparison.CurrentCultureIgnoreCase) == 0);
            SaveDate(entry.Date);
            UpdateRecentFoodItems(entry.Date, entry.Period);
        }

        public IEnumerable<SearchResult> GetCommonFoodItems(Period mealtime)
        {
            return _dataRepository.GetCommonFoodItems(mealtime);
        }

        /// <summary>
        /// A lazy iterator: LoadRecentFoodItems runs on the first MoveNext, not at the call. Names
        /// are de-duplicated by their lowercase form, so the first row seen for a name wins.
        /// </summary>
        public IEnumerable<SearchResult> GetRecentFoodItems(Period mealtime)
        {
            LoadRecentFoodItems();
            HashSet<string> returned = new HashSet<string>();
            foreach (RecentItemRow item in _recentItemData.GetPeriodItemsReverse(mealtime))
            {
                if (!returned.Contains(item.Text.ToLower()))
                {
                    returned.Add(item.Text.ToLower());
                    // The factory defers loading the full FoodItem until a result is chosen; if
                    // that text can no longer be found, a bare FoodItem with just the text is
                    // used.
                    yield return new SearchResult(item.Text, SearchSource.Recent, item.Image, item.Picture, QualityRating.none, 0.0f, () => LoadRecentFoodItem(item.Text) ?? new FoodItem(item.Text));
                }
            }
        }

        /// <summary>
        /// Finds the last day the text was logged, then returns the item of the first entry on that
        /// day with the same text, checking periods in enum order. The default String.Compare is
        /// case-sensitive here, unlike DeleteEntry. Returns null if the index has no date or no
        /// entry matches.
        /// </summary>
        public FoodItem LoadRecentFoodItem(string text)
        {
            LoadRecentFoodItems();
            var lastDate = _recentItemData.GetLastItemDate(text);
            if (lastDate != DateTime.MinValue)
            {
                DateData data = GetDayObject(lastDate);
                foreach (Period period in EnumUtils.GetAllEnumValuesExceptFirst<Period>())
                {
                    PeriodData list = data.GetPeriodIfData(period);
                    if (list != null)
                    {
                        foreach (Entry entry in list.Entries)
                        {
                            if (String.Compare(entry.Text, text) == 0)
                            {
                                return entry.Item;
                            }
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        #region Search

        public SearchTerms GetSearchTerms(string searchString) => _dataRepository.GetSearchTerms(searchString);

        /// <summary>
        /// Yields in a fixed order: matching recipes, then recent items, then repository results.
        /// Being lazy, a caller that stops early never queries the repository.
        /// </summary>
        public IEnumerable<SearchResult> SearchFoodItems(SearchTerms terms)
        {
            LoadRecentFoodItems();

            foreach (Recipe recipe in SearchRecipes(terms))
            {
                yield return new SearchResult(recipe.Text, SearchSource.Recipes, recipe.Image, recipe.Picture, QualityRating.none, 0.0f, () => recipe);
            }
            foreach (RecentItemRow item in _recentItemData.SearchFoodItems(terms))
            {
                yield return new SearchResult(item.Text, SearchSource.Recent, item.Image, item.Picture, QualityRating.none, 0.0f, () => LoadRecentFoodItem(item.Text) ?? new FoodItem(item.Text));
            }
            foreach (SearchResult r in _dataRepository.SearchFoodItems(terms))
            {
                yield return r;
            }
        }

        #endregion

        #region WeightMeasurement

        /// <summary>
        /// Soft-deleted measurements stay in the list so they are saved, but are hidden from
        /// readers.
        /// </summary>
        public IEnumerable<WeightMeasurement> AllWeightMeasurements()
        {
            if (_weightMeasurements == null)
            {
                _weightMeasurements = _dataRepository.LoadWeightMeasurements();
            }
            return _weightMeasurements.Where(m => !m.IsDeleted);
        }

        public WeightMeasurement FindWeightMeasurement(DateTime date)
        {
            if (_weightMeasurements == null)
            {
                _weightMeasurements = _dataRepository.LoadWeightMeasurements();
            }

            // Date equality is exact, so a measurement with a time part will not match a midnight
            // date.
            return _weightMeasurements.Where(m => !m.IsDeleted && m.Date == date).FirstOrDefault();
        }

        private void SaveWeightMeasurements()
        {
            if (_weightMeasurements != null)
            {
                _dataRepository.SaveWeightMeasurements(_weightMeasurements);
            }
        }

        /// <summary>
        /// Adds the measurement if it is not already in the list. If NewDate differs from Date, it
        /// is moved. Example: a reading on day A with NewDate day B. Other records on A are
        /// removed, a deleted placeholder is added for A, and the reading's Date becomes B. The
        /// list is then sorted by date and saved.
        /// </summary>
        public void UpsertWeightMeasurement(WeightMeasurement weightMeasurement)
        {
            if (_weightMeasurements == null)
            {
                _weightMeasurements = _dataRepository.LoadWeightMeasurements();
            }
            if (!_weightMeasurements.Contains(weightMeasurement))
            {
                _weightMeasurements.Add(weightMeasurement);
            }
            if (weightMeasurement.NewDate != weightMeasurement.Date)
            {
                _weightMeasurements.RemoveAll(r => r.Date == weightMeasurement.Date && r != weightMeasurement);
                // The placeholder is created with IsDeleted set, so readers skip it, but a saved
                // record still exists for the old date.
                _weightMeasurements.Add(new WeightMeasurement(weightMeasurement.Date, 0.0f, true));
                weightMeasurement.Date = weightMeasurement.NewDate;
            }
            _weightMeasurements.Sort((i, j) => i.Date.CompareTo(j.Date));
            SaveWeightMeasurements();
        }

        /// <summary>
        /// Deletion is soft: the flag is set and the record goes through the normal upsert so it is
        /// saved.
        /// </summary>
        public void DeleteWeightMeasurement(WeightMeasurement weightMeasurement)
        {
            weightMeasurement.IsDeleted = true;
            UpsertWeightMeasurement(weightMeasurement);
        }

        #endregion

        #region Recipe

        public IEnumerable<Recipe> AllRecipes()
        {
            if (_recipes == null)
            {
                _recipes = _dataRepository.LoadRecipes();
            }
            // Hides deleted recipes and returns the rest ordered by Text.
            return _recipes.Where(r => !r.IsDeleted).OrderBy(r => r.Text);
        }

        public Recipe FindRecipe(string Text)
        {
            if (_recipes == null)
            {
                _recipes = _dataRepository.LoadRecipes();
            }
            // Compares by ToLower, so the lookup ignores case; the first non-deleted match is
            // returned.
            return _recipes.Where(r => !r.IsDeleted && r.Text.ToLower() == Text.ToLower()).FirstOrDefault();
        }

        public void SaveRecipes()
        {
            _dataRepository.SaveRecipes(_recipes);
        }

        /// <summary>
        /// Collects eagerly into a list using an OR match on the recipe text. Going through
        /// AllRecipes makes sure the recipes are loaded.
        /// </summary>
        public IEnumerable<Recipe> SearchRecipes(SearchTerms terms)
        {
            List<Recipe> recipes = new List<Recipe>();
            foreach (Recipe r in AllRecipes())
            {
                if (terms.IsORHit(r.Text))
                {
                    recipes.Add(r);
                }
            }
            return recipes;
        }

        /// <summary>
        /// Unlike the weight and workout upserts, it does not sort, and reference Contains decides
        /// whether the recipe is added.
        /// </summary>
        public void UpsertRecipe(Recipe Recipe)
        {
            if (_recipes == null)
            {
                _recipes = _dataRepository.LoadRecipes();
            }
            if (!_recipes.Contains(Recipe))
            {
                _recipes.Add(Recipe);
            }
            SaveRecipes();
        }

        public void DeleteRecipe(Recipe recipe)
        {
            recipe.IsDeleted = true;
            UpsertRecipe(recipe);
        }

        #endregion

        #region UserSettings

        /// <summary>
        /// Errors are logged and swallowed so a failed save never reaches the caller.
        /// </summary>
        public void SaveUserSettings()
        {
            try
            {
                lock (StatLock)
                {
                    _dataRepository.SaveSettings(UserSettings);
                }
            }
            catch (Exception e)
            {
                Logger.Warning(e, nameof(SaveUserSettings));
            }
        }

        /// <summary>
        /// Checks for null again inside the lock so that two threads racing past the property's
        /// null check load the settings only once.
        /// </summary>
        private UserSettings GetUserSettings()
        {
            Session.RecordTrace(nameof(LocalStorage) + "." + nameof(GetUserSettings));

            lock (StatLock)
            {
                if (_userSettings == null)
                {
                    _userSettings = _dataRepository.LoadSettings() ?? new UserSettings();
                }
                return _userSettings;
            }
        }

        #endregion

        #region AppStats

        public void SaveAppStats()
        {
            try
            {
                lock (StatLock)
                {
                    _dataRepository.SaveAppStats(AppStats);
                }
            }
            catch (Exception e)
            {
                Logger.Warning(e, nameof(SaveAppStats));
            }
        }

        /// <summary>
        /// Same lazy, lock-guarded load as the settings, falling back to a new AppStats.
        /// </summary>
        private AppStats GetAppStats()
        {
            Session.RecordTrace(nameof(LocalStorage) + "." + nameof(GetAppStats));
            lock (StatLock)
            {
                if (_appStats == null)
                {
                    _appStats = _dataRepository.LoadAppStats() ?? new AppStats();
                }

                return _appStats;
            }
        }

        #endregion

        #region Stats

        /// <summary>
        /// Stats are grouped by the calendar date of the milestone's client time. The day's stats
        /// are loaded once into _statCache, and then the whole day is re-saved after each addition.
        /// </summary>
        public void AddMilestone(MilestoneData milestone)
        {
            try
            {
                lock (StatLock)
                {
                    DateTime key = milestone.ClientTime.Date;
                    if (!_statCache.ContainsKey(key))
                    {
                        _statCache.Add(key, _dataRepository.LoadStats(key));
                    }
                    _statCache[key].Milestones.Add(milestone);
                    _dataRepository.SaveStats(_statCache[key], key, AppStats.CurrentVersion);
                }
            }
            catch (Exception e)
            {
                Logger.Warning(e, nameof(AddMilestone));
            }
        }

        /// <summary>
        /// Files the trace under today's local date, not any date from the content, and saves the
        /// whole day's stats.
        /// </summary>
        public void SaveTraceFile(string Key, string Content)
        {
            try
            {
                lock (StatLock)
                {
                    DateTime key = DateTime.Now.Date;
                    if (!_statCache.ContainsKey(key))
                    {
                        _statCache.Add(key, _dataRepository.LoadStats(key));
                    }
                    _statCache[key].Traces.Add(new Tuple<string, string>(Key, Content));
                    _dataRepository.SaveStats(_statCache[key], key, AppStats.CurrentVersion);
                }
            }
            catch (Exception e)
            {
                Logger.Warning(e, nameof(SaveTraceFile));
            }
        }

        /// <summary>
        /// Acts only when that date is already in _statCache; otherwise it returns without loading
        /// or saving anything.
        /// </summary>
        public void DeleteProcessedMilestone(Guid EventUniqueID, DateTime date)
        {
            try
            {
                lock (StatLock)
                {
                    if (!_statCache.ContainsKey(date))
                    {
                        return;
                    }

                    _statCache[date].Milestones.RemoveAll(m => m.EventUniqueID == EventUniqueID);
                    _dataRepository.SaveStats(_statCache[date], date, AppStats.CurrentVersion);
                }
            }
            catch (Exception e)
            {
                Logger.Warning(e, "DeleteProcessedMilestone");
            }
        }

        #endregion

        #region Full sync

        /// <summary>
        /// Rejects inconsistent content before anything is written or any cache is touched. The
        /// checks that follow are independent ifs, so a name matching several patterns triggers
        /// each of them.
        /// </summary>
        public void UpdateFile(string Folder, string Filename, string Content, DateTime ChangedUTC)
        {
            if (!_dataRepository.IsDataFileConsistent(Folder, Filename, Content))
            {
                throw new Exception("DateFileConsistencyError: " + Filename);
            }
            // Files whose name contains "RecentItems" are never written from sync; the index is
            // kept up to date locally instead.
            if (!Filename.Contains("RecentItems"))
            {
                _dataRepository.SaveFile(Folder, Filename, Content, ChangedUTC);
            }
            if (Filename.Contains("UserSettings"))
            {
                _userSettings = null;
                DataMessage.Send(DataMessage.Message.DataFileChanged, DataMessage.DataFile.Settings, true);
            }
            if (Filename.StartsWith("Day"))
            {
                // The date is parsed from the file name after its first four characters.
                DateTime date = DateTime.Parse(Filename.Substring(4));
                // Evicting before UpdateRecentFoodItems makes GetDayObject reload the day from the
                // file just saved, so the index reflects the synced content.
                if (_dateCache.ContainsKey(date))
                {
                    _dateCache.TryRemove(date, out _);
                }
                UpdateRecentFoodItems(date);

                // Listeners are told that the day's contents changed after the cache and index are
                // refreshed.
                PeriodMessage.SendContentsChanged(date);
            }
            if (Filename.Contains("WeightMeasurements"))
            {
                _weightMeasurements = null;
                DataMessage.Send(DataMessage.Message.DataFileChanged, DataMessage.DataFile.Weight, true);
            }
            if (Filename.Contains("Recipes"))
            {
                _recipes = null;
                DataMessage.Send(DataMessage.Message.DataFileChanged, DataMessage.DataFile.Recipes, true);
            }
            if (Filename.Contains("Workouts"))
            {
                _workouts = null;
                DataMessage.Send(DataMessage.Message.DataFileChanged, DataMessage.DataFile.Workouts, true);
            }
        }

        #endregion

        #region Workous

        /// <summary>
        /// Filters the non-deleted workouts by exact date, returning a new list each call.
        /// </summary>
        public List<Workout> GetDateWorkouts(DateTime date)
        {
            return AllWorkouts().Where(w => w.Date == date).ToList();
        }

        public IEnumerable<Workout> AllWorkouts()
        {
            if (_workouts == null)
            {
                _workouts = _dataRepository.LoadWorkouts();
            }
            // Soft-deleted workouts stay stored but are hidden here.
            return _workouts.Where(m => !m.IsDeleted);
        }

        private void SaveWorkouts()
        {
            if (_workouts != null)
            {
                _dataRepository.SaveWorkouts(_workouts);
            }
        }

        /// <summary>
        /// Adds the workout if it is not already in the list, keeps the list sorted by date, and
        /// saves it.
        /// </summary>
        public void UpsertWorkout(Workout Workout)
        {
            if (_workouts == null)
            {
                _workouts = _dataRepository.LoadWorkouts();
            }
            if (!_workouts.Contains(Workout))
            {
                _workouts.Add(Workout);
            }
            _workouts.Sort((i, j) => i.Date.CompareTo(j.Date));
            SaveWorkouts();
        }

        public void DeleteWorkout(Workout Workout)
        {
            Workout.IsDeleted = true;
            UpsertWorkout(Workout);
        }

        /// <summary>
        /// Walks the stored list backwards; after UpsertWorkout has sorted it, this gives the
        /// newest date first. A new Exercise is built per workout on each enumeration.
        /// </summary>
        public IEnumerable<Exercise> GetRecentExercises()
        {
            foreach (Workout workout in AllWorkouts().Reverse())
            {
                yield return new Exercise(workout);
            }
        }

        #endregion

    }
}
