/*
 * Converts the app's settings, stats, day journals, recent items, recipes, weight measurements,
 * workouts, usage stats and per-file sync times to and from text kept in the injected local store,
 * and answers food lookups from the shared food database. Writes build a Serializer tree of keyed
 * nodes with child values and store GetXML; reads parse with FromXML and walk nodes with Select
 * and Read. Entries and recipes are read and written recursively, since an entry can hold a recipe
 * whose ingredients are entries again. Server change times are loaded lazily into an instance list
 * that SaveFile and the sync-status methods update and rewrite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FoodJournal.Framework.Utils;
using FoodJournal.Database.V3;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Logging;
using FoodJournal.Database.Utils;

namespace FoodJournal.Database
{
    public class DataRepository : IDataRepository
    {
        /// <summary>
        /// Every read and write goes through this store, addressing a record by three strings. Each
        /// load and save pair below must use the same triple, or saved data is never read back.
        /// </summary>
        private readonly ILocalDb _localDb;

        private const int CacheMaxDays = 30;
        private const string serializertrue = "true";
        /// <summary>
        /// Null until the first Get or SetServerFileChangedUTC call loads it from the store. After
        /// that, this in-memory list is the copy that is changed and rewritten.
        /// </summary>
        private List<SyncFileStatus> _serverFileStatus;

        public DataRepository(ILocalDb localDb)
        {
            _localDb = localDb;
        }

        /// <summary>
        /// The literal "UserSettings" here has to equal typeof(UserSettings).Name, which
        /// SaveSettings uses for the same record.
        /// </summary>
        public UserSettings LoadSettings()
        {
            return _localDb.ReadDataContract<UserSettings>("Settings", "UserSettings", "All");
        }

        public void SaveSettings(UserSettings userSettings)
        {
            _localDb.WriteDataContract("Settings", typeof(UserSettings).Name, "All", userSettings);
        }

        public AppStats LoadAppStats()
        {
            return _localDb.ReadDataContract<AppStats>("AppStats", typeof(AppStats).Name, "All");
        }

        public void SaveAppStats(AppStats appStats)
        {
            // Stamped before writing, so the stored copy carries the time of this save. The
            // caller's object is changed as well.
            appStats.LastSavedUTC = DateTime.UtcNow;
            _localDb.WriteDataContract("AppStats", typeof(AppStats).Name, "All", appStats);
        }

        /// <summary>
        /// Checks run by filename substring in this order, so a name containing both "UserSettings"
        /// and "AppStats" is checked as settings. Semaphore files pass without parsing. Any other
        /// file passes only when Folder is empty and the content parses. A non-empty Folder throws,
        /// and the catch logs it and returns false, as it does for any other exception.
        /// </summary>
        public bool IsDataFileConsistent(string Folder, string Filename, string Content)
        {
            try
            {
                if (Filename.Contains("UserSettings"))
                {
                    return _localDb.IsDataContractConsistent<UserSettings>(Content) != null;
                }

                if (Filename.Contains("AppStats"))
                {
                    return _localDb.IsDataContractConsistent<AppStats>(Content) != null;
                }

                if (Filename.Contains("Semaphore"))
                {
                    return true;
                }

                if (string.IsNullOrEmpty(Folder))
                {
                    return Serializer.FromXML(Content) != null;
                }

                throw new ArgumentOutOfRangeException(nameof(Folder));
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "Filename", Filename, "IsDataFileConsistent");
                return false;
            }
        }

        public void SaveFile(string Folder, string Filename, string Content, DateTime ChangedUTC)
        {
            // Content is written first and the server change time recorded after. The status
            // record is rewritten only if that time differs from the one already held.
            _localDb.Write(null, Folder, Filename, Content);
            SetServerFileChangedUTC(Folder, Filename, ChangedUTC);
        }

        /// <summary>
        /// Filled once, on the first GetLockID call, and reused by every later call.
        /// </summary>
        static HashSet<string> unlockedItems;

        /// <summary>
        /// Returns null when the lower-cased name is in the unlocked set, otherwise LockID
        /// unchanged. For example, "Apple" with lock "L1" gives null if "apple" is in the set, else
        /// "L1". Name must not be null, since ToLower is called on it.
        /// </summary>
        public static string GetLockID(string Name, string LockID)
        {
            if (unlockedItems == null)
            {
                unlockedItems = FoodDatabase.Instance.GetUnlockedCommonItems();
            }
            if (unlockedItems.Contains(Name.ToLower()))
            {
                return null;
            }
            return LockID;
        }

        public IEnumerable<SearchResult> GetCommonFoodItems(Period mealtime)
        {
            // The query is deferred: nothing is read until the caller enumerates, and each
            // enumeration runs it again, GetLockID included. Only the first 200 common items for
            // the meal time become results, all with rank 0. The full item is built only when a
            // result's load delegate is invoked.
            var limit = 200;
            var db = FoodDatabase.Instance;
            var results =
            from i in db.GetCommonItems(mealtime).Take(limit)
            select
                new SearchResult(
                    text: i.Name,
                    source: SearchSource.Common,
                    image: i.Image,
                    picture: null,
                    qualityrating: i.Rating,
                    rank: 0,
                    load: () => db.ItemFromIndexRecord(i),
                    lockID: GetLockID(i.Name, i.LockID),
                    isNew: false
                );
            return results;
        }

        public SearchTerms GetSearchTerms(string Query)
        {
            return FoodDatabase.Instance.GetSearchTerms(Query);
        }

        public IEnumerable<SearchResult> SearchFoodItems(SearchTerms terms)
        {
            // Up to 100 index matches are fetched, scored against the terms, sorted best first,
            // and the top 75 kept. Of 100 hits, the 25 lowest-scoring are dropped. Like the common
            // list, nothing runs until the caller enumerates.
            var limit = 100;
            var limit2 = 75;
            var db = FoodDatabase.Instance;

            var results =
            db.Find(terms.Tokens, limit)
            .Select(i =>
                new SearchResult(
                            text: i.Name,
                     source: SearchSource.Database,
                     image: i.Image,
                     picture: null,
                     qualityrating: i.Rating,
                     rank: i.Rank,
                    load: () => db.ItemFromIndexRecord(i),
                    lockID: GetLockID(i.Name, i.LockID),
                     isNew: false
            ))
            .OrderByDescending(sr => sr.GetAccuracyScoreHigherIsBetter(terms))
            .Take(limit2);

            return results;
        }

        /// <summary>
        /// If nothing is stored, this returns an empty RecentItemData. If stored text fails to
        /// parse, it returns null, so callers must handle both outcomes.
        /// </summary>
        public RecentItemData LoadRecentFoodItems()
        {
            var recentFoodData = new RecentItemData();
            var xml = _localDb.Read("RecentItems", "RecentItems", "All");
            if (!string.IsNullOrEmpty(xml))
            {
                var s = Serializer.FromXML(xml);
                if (s == null)
                {
                    return null;
                }

                foreach (var r in s.Select("Date"))
                {
                    // One row per "Date" node, keyed by its date string. The Period value must be
                    // an exact enum name, or Enum.Parse throws.
                    recentFoodData.AddRow(new RecentItemRow(
                        r.Key.ToDateTime(),
                        (Period)Enum.Parse(typeof(Period), r.Read("Period")),
                        r.Read("Text"),
                        r.Read("Image"),
                        r.Read("Picture")));
                }
            }
            return recentFoodData;
        }

        public void SaveRecentFoodItems(RecentItemData data)
        {
            // Writes the same "Date" node shape that LoadRecentFoodItems reads: the date as key,
            // with period, text and both images as children.
            var s = new Serializer("RecentItems", "All");

            foreach (var row in data.Rows)
            {
                s
                    .Add("Date", row.Date.ToStorageStringDate())
                    .Write("Period", row.Period.ToString())
                    .Write("Text", row.Text)
                    .Write("Image", row.Image)
                    .Write("Picture", row.Picture);
            }

            var xml = s.GetXML();
            _localDb.Write("RecentItems", "RecentItems", "All", xml);
        }

        /// <summary>
        /// Stored under the month string, "Day" and the date string, the same triple LoadDate
        /// reads.
        /// </summary>
        public void SaveDate(DateData dateData, List<Period> SelectedPeriods)
        {
            var p = GetXmlForDateData(dateData, SelectedPeriods);
            var month = dateData.Date.ToStorageStringMonth();
            var date = dateData.Date.ToStorageStringDate();
            _localDb.Write(month, "Day", date, p);
        }

        public DateData LoadDate(DateTime date)
        {
            // Starts as an empty day, so a read or parse failure caught below returns an empty day
            // instead of throwing.
            var result = new DateData(date);
            try
            {
                var month = date.ToStorageStringMonth();
                var d = date.ToStorageStringDate();
                var xml = _localDb.Read(month, "Day", d);
                result = ParseDateDataFromXml(date, xml);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "LoadDate");
            }
            return result;
        }

        /// <summary>
        /// Gives the same text SaveDate stores, without writing anything.
        /// </summary>
        public string GetXmlForDate(DateData dateData, List<Period> SelectedMeals)
        {
            return GetXmlForDateData(dateData, SelectedMeals);
        }

        string GetXmlForDateData(DateData dateData, List<Period> SelectedMeals)
        {
            var s = new Serializer("Date", dateData.Date.ToStorageStringDate());
            // The first Period value is skipped, and periods for which GetPeriodIfExists returns
            // null write no node at all.
            foreach (var period in EnumUtils.GetAllEnumValuesExceptFirst<Period>())
            {
                var periodData = dateData.GetPeriodIfExists(period);
                if (periodData != null)
                {
                    var ss = s.Add("Period", period.ToString());
                    // LastChanged is stamped with the current local time on every serialization
                    // rather than taken from the period data, so saving an unchanged day still
                    // moves it.
                    ss.Write("LastChanged", DateTime.Now.ToStorageStringFull());
                    ss.Write("Note", periodData.Note);
                    // A zero time is left out; on reading, a missing Time becomes TimeSpan.Zero,
                    // so the value survives the round trip.
                    if (periodData.Time != TimeSpan.Zero)
                        ss.Write("Time", periodData.Time.ToString("hh\\:mm\\:ss"));
                    foreach (var e in periodData.Entries)
                    {
                        WriteEntryDetails(ss.Add("Entry", e.Text), e);
                    }
                }
            }
            return s.GetXML();
        }

        /// <summary>
        /// When IsRecipe is exactly "True", the same node is read as a recipe, so the recipe key
        /// comes from the entry node's key. Otherwise a plain FoodItem keyed by the node key is
        /// rebuilt from its stored nutrition, serving sizes, source and image. An unparseable
        /// AmountScale becomes NaN.
        /// </summary>
        static void ReadEntryDetails(Serializer serializer, Entry entry)
        {
            entry.AmountSelectedDB = serializer.Read("Amount");
            entry.AmountScaleDB = serializer.Read("AmountScale").ParseStorage(float.NaN);
            entry.Picture = serializer.Read("Picture");
            entry.Image = serializer.Read("Image");
            entry.SpeechTag = serializer.Read("SpeechTag");

            FoodItem item;
            if (serializer.Read("IsRecipe") == "True")
            {
                item = ReadRecipe(serializer);
            }
            else
            {
                item = new FoodItem(serializer.Key);
                item.Nutrition.Read(serializer.Read("Properties"));
                item.ServingSizes.Read(serializer.Read("ServingSizes"));
                item.SourceID = serializer.Read("SourceID");
                // When ItemImage reads as null, the entry-level Image value is used instead.
                item.Image = serializer.Read("ItemImage") ?? serializer.Read("Image");
            }
            entry.Item = item;
        }

        /// <summary>
        /// Mirrors ReadEntryDetails: entry fields first, then either recipe details on the same
        /// node or the plain item's four fields. Recipes recurse through WriteRecipeDetails back
        /// into this method for each ingredient.
        /// </summary>
        void WriteEntryDetails(Serializer serializer, Entry entry)
        {
            var i = entry.Item;
            serializer
                .Write("Amount", entry.AmountSelectedDB)
                .Write("AmountScale", entry.AmountScaleDB.ToStorageString())
                .Write("Grams", entry.TotalWeight.ToStorageString())  // Info only, is recalculated 
                .Write("Image", entry.Image)
                .Write("Picture", entry.Picture)
                .Write("SpeechTag", entry.SpeechTag);

            // A recipe is written with its IsRecipe marker and full details. Without the marker,
            // ReadEntryDetails would rebuild it as a plain FoodItem.
            if (i is Recipe)
            {
                serializer.Write("IsRecipe", "True");
                WriteRecipeDetails(serializer, i as Recipe);
            }
            else
            {
                serializer
                    .Write("ServingSizes", i.ServingSizes.ToStorageString())
                    .Write("Properties", i.Nutrition.ToStorageString())
                    .Write("SourceID", i.SourceID)
                    .Write("ItemImage", i.Image);
            }
        }

        /// <summary>
        /// Reads both top-level "Recipe" nodes and entry nodes marked IsRecipe. Boolean values
        /// count as true only for the exact string "True". Each "Ingredient" child goes through
        /// ReadEntryDetails, so ingredients that are themselves recipes are read recursively.
        /// </summary>
        static Recipe ReadRecipe(Serializer r)
        {
            // for backwards-compatibility:
            var text = r.Read("Text");
            // When the node has no Text value, the node key becomes the recipe text.
            if (string.IsNullOrEmpty(text))
                text = r.Key;

            var recipe = new Recipe(text)
            {
                Key = r.Key,
                Yield = (Amount)r.Read("Yield"),
                Weight = r.Read("Weight"),
                Picture = r.Read("Picture"),
                CookingTime = r.ReadInt("CookingTime"),
                Difficulty = r.ReadEnum<RecipeDifficulty>("Difficulty"),
                IsPublic = r.Read("IsPublic") == "True",
                Instructions = r.Read("Instructions"),
                Image = r.Read("Image"),
                IsDeleted = r.Read("IsDeleted") == "True"
            };

            recipe.Nutrition.Read(r.Read("Properties"));
            recipe.ServingSizes.Read(r.Read("ServingSizes"));

            foreach (var i in r.Select("Ingredient"))
            {
                var e = new Entry(i.Key);
                ReadEntryDetails(i, e);
                recipe.Ingredients.Add(e);
            }

            return recipe;
        }

        /// <summary>
        /// Writes fields under the names ReadRecipe reads. IsDeleted is written only when true,
        /// matching the read side, where an absent value counts as false. Ingredients become
        /// "Ingredient" children keyed by their text.
        /// </summary>
        void WriteRecipeDetails(Serializer s, Recipe recipe)
        {
            s
            .Write("Text", recipe.Text)
            .Write("Yield", recipe.Yield.ToStorageString())
            .Write("Weight", recipe.Weight)
            .Write("Picture", recipe.Picture)
            .Write("CookingTime", recipe.CookingTime.ToString())
            .Write("Difficulty", recipe.Difficulty.ToString())
            .Write("IsPublic", recipe.IsPublic ? "True" : "False")
            .Write("Instructions", recipe.Instructions)
            .Write("Properties", recipe.Nutrition.ToStorageString())
            .Write("ServingSizes", recipe.ServingSizes.ToStorageString())
            .Write("Image", recipe.Image)
            .WriteIf(recipe.IsDeleted, "IsDeleted", "True");

            foreach (var i in recipe.Ingredients)
            {
                WriteEntryDetails(s.Add("Ingredient", i.Text), i);
            }
        }

        /// <summary>
        /// Null text gives an empty day, and text that does not parse does too. Otherwise each
        /// "Period" node is rebuilt with its entries. An unknown period name or an unparseable
        /// LastChanged throws, which LoadDate catches.
        /// </summary>
        public static DateData ParseDateDataFromXml(DateTime date, string xml)
        {
            var dateData = new DateData(date);
            if (xml == null)
                return dateData;

            var s = Serializer.FromXML(xml);
            if (s != null)
            {
                foreach (var p in s.Select("Period"))
                {
                    var periodString = p.Key;
                    var period = (Period)Enum.Parse(typeof(Period), periodString);

                    // If LastChanged is absent, DateTime.MinValue stays.
                    var LastChanged = DateTime.MinValue;
                    if (p.Read("LastChanged") != null)
                        LastChanged = DateTime.Parse(p.Read("LastChanged"));

                    var Note = p.Read("Note");
                    var timeStr = p.Read("Time");
                    TimeSpan time;
                    if (!string.IsNullOrEmpty(timeStr) && TimeSpan.TryParse(timeStr, out time))
                    {
                        // Rebuilt from hours, minutes and seconds only, dropping days and
                        // fractions. For example, "1.02:30:15.5" parses to 1 day 02:30:15.5 and is
                        // kept as 02:30:15.
                        time = new TimeSpan(time.Hours, time.Minutes, time.Seconds);
                    }
                    else
                    {
                        time = TimeSpan.Zero;
                    }

                    List<Entry> entries = new List<Entry>();
                    foreach (var e in p.Select("Entry"))
                    {
                        // Each entry takes the day and period of the node it sits under.
                        var entry = new Entry(date, period, e.Key)
                        {
                            Date = date,
                            Period = period
                        };

                        ReadEntryDetails(e, entry);
                        entries.Add(entry);
                    }
                    dateData.SetPeriod(new PeriodData(period, time, Note, entries, LastChanged));
                }
            }
            return dateData;
        }


        /// <summary>
        /// Returns an empty list when nothing is stored or the text does not parse.
        /// </summary>
        public List<Recipe> LoadRecipes()
        {
            List<Recipe> recipes = new List<Recipe>();
            var xml = _localDb.Read("Recipes", "Recipes", "All");
            if (!string.IsNullOrEmpty(xml))
            {
                var s = Serializer.FromXML(xml);
                if (s != null)
                {
                    foreach (var r in s.Select("Recipe"))
                    {
                        var recipe = ReadRecipe(r);
                        recipes.Add(recipe);
                    }
                }
            }
            return recipes;
        }

        public void SaveRecipes(List<Recipe> recipes)
        {
            var s = new Serializer("Recipes", "All");

            foreach (var recipe in recipes)
            {
                // Each recipe node is keyed by Recipe.Key, which ReadRecipe restores from the node
                // key.
                WriteRecipeDetails(s.Add("Recipe", recipe.Key), recipe);
            }
            var xml = s.GetXML();
            _localDb.Write("Recipes", "Recipes", "All", xml);
        }

        /// <summary>
        /// Static, so stored text can be parsed without a store. Each node key is the measurement
        /// date. Weight becomes NaN when unparseable, and IsDeleted is true only for "True".
        /// </summary>
        public static List<WeightMeasurement> ParseWeightMeasurements(string xml)
        {
            var weightMeasurements = new List<WeightMeasurement>();
            if (!string.IsNullOrEmpty(xml))
            {
                var s = Serializer.FromXML(xml);
                if (s != null)
                {
                    foreach (var w in s.Select("WeightMeasurement"))
                    {
                        var date = DateTime.Parse(w.Key);
                        var weight = w.Read("Weight").ParseStorage(float.NaN);

                        weightMeasurements.Add(new WeightMeasurement(date, weight, w.Read("IsDeleted") == "True"));
                    }
                }
            }
            return weightMeasurements;
        }

        public List<WeightMeasurement> LoadWeightMeasurements()
        {
            var xml = _localDb.Read("WeightMeasurements", "WeightMeasurements", "All");
            return ParseWeightMeasurements(xml);
        }

        public void SaveWeightMeasurements(List<WeightMeasurement> WeightMeasurements)
        {
            var s = new Serializer("WeightMeasurements", "All");

            foreach (var w in WeightMeasurements)
            {
                s
                .Add("WeightMeasurement", w.Date.ToStorageStringDate())
                .Write("Weight", w.Weight.ToStorageString())
                .WriteIf(w.IsDeleted, "IsDeleted", "True");
            }
            var xml = s.GetXML();
            _localDb.Write("WeightMeasurements", "WeightMeasurements", "All", xml);
        }

        /// <summary>
        /// Created comes from the node key, which SaveWorkouts writes as a full timestamp. An
        /// unknown Icon leaves the enum's default value, because the TryParse result is ignored.
        /// Minutes becomes NaN when unparseable. The key and Date must parse, or DateTime.Parse
        /// throws.
        /// </summary>
        public static List<Workout> ParseWorkouts(string xml)
        {
            List<Workout> Workouts = new List<Workout>();
            if (!string.IsNullOrEmpty(xml))
            {
                var s = Serializer.FromXML(xml);
                if (s != null)
                {
                    foreach (var w in s.Select("Workout"))
                    {
                        var created = DateTime.Parse(w.Key);
                        ExerciseIcon icon;
                        Enum.TryParse(w.Read("Icon"), out icon);

                        Workouts.Add(new Workout(w.Read("Text"))
                        {
                            Created = created,
                            Date = DateTime.Parse(w.Read("Date")),
                            Icon = icon,
                            Minutes = w.Read("Minutes").ParseStorage(float.NaN),
                            METOverriden = w.Read("METOverriden") == "True",
                            MET = w.Read("MET").ParseStorageOptional(),
                            Calories = w.Read("Calories").ParseStorageOptional(),
                            ShowDistance = w.Read("ShowDistance") == "True",
                            Distance = w.Read("Distance").ParseStorageOptional(),
                            Kph = w.Read("Kph").ParseStorageOptional(),
                            Note = w.Read("Note"),
                            IsDeleted = w.Read("IsDeleted") == "True"
                        });
                    }
                }
            }
            return Workouts;
        }

        public List<Workout> LoadWorkouts()
        {
            var xml = _localDb.Read("Workouts", "Workouts", "All");
            return ParseWorkouts(xml);
        }

        public void SaveWorkouts(List<Workout> Workouts)
        {
            var s = new Serializer("Workouts", "All");

            foreach (var w in Workouts)
            {
                // Booleans are written with ToString, giving "True" or "False", which the reader
                // compares against "True".
                s.Add("Workout", w.Created.ToStorageStringFull())
                    .Write("Date", w.Date.ToStorageStringDate())
                    .Write("Icon", w.Icon.ToString())
                    .Write("Text", w.Text)
                    .Write("Minutes", w.Minutes.ToStorageString())
                    .Write("METOverriden", w.METOverriden.ToString())
                    .Write("MET", w.MET.ToStorageString())
                    .Write("Calories", w.Calories.ToStorageString())
                    .Write("ShowDistance", w.ShowDistance.ToString())
                    .Write("Distance", w.Distance.ToStorageString())
                    .Write("Kph", w.Kph.ToStorageString())
                    .Write("Note", w.Note)
                    .WriteIf(w.IsDeleted, "IsDeleted", "True");
            }
            var xml = s.GetXML();
            _localDb.Write("Workouts", "Workouts", "All", xml);
        }

        public Stats LoadStats(DateTime date)
        {
            var d = date.ToStorageStringDate();
            // One stats record per day, with an empty first key part; SaveStats writes the same
            // triple.
            var xml = _localDb.Read("", "Stats", d);
            return ReadStats(xml);
        }

        /// <summary>
        /// Returns empty Stats when the text is empty or does not parse. The root key holds the
        /// stats date. Milestone keys and SessionID must be GUID text and ClientTime a parseable
        /// date, or this throws. Experiment uses TryReadInt.
        /// </summary>
        public static Stats ReadStats(string xml)
        {
            var stats = new Stats();
            if (!string.IsNullOrEmpty(xml))
            {
                var s = Serializer.FromXML(xml);
                if (s != null)
                {
                    stats.Date = DateTime.Parse(s.Key);
                    stats.Version = s.Read("Version");
                    foreach (var m in s.Select("Milestone"))
                    {
                        var data = new MilestoneData()
                        {
                            EventUniqueID = new Guid(m.Key),
                            ClientTime = DateTime.Parse(m.Read("ClientTime")),
                            SessionID = new Guid(m.Read("SessionID")),
                            SessionCount = m.ReadInt("SessionCount"),
                            Version = m.Read("Version"),
                            Locale = m.Read("Locale"),
                            Experiment = m.TryReadInt("Experiment"),
                            BootTime = m.ReadInt("BootTime"),
                            Milestone = m.Read("Milestone"),
                            Argument1 = m.Read("Argument1"),
                            Argument2 = m.Read("Argument2"),
                        };
                        stats.Milestones.Add(data);
                    }

                    foreach (var t in s.Select("Trace"))
                    {
                        stats.Traces.Add(new Tuple<string, string>(t.Key, t.Read("Contents")));
                    }
                }
            }
            return stats;
        }

        public void SaveStats(Stats stats, DateTime date, string Version)
        {
            var s = new Serializer("Stats", date.ToStorageStringDate());
            s.Write("Version", Version);

            // Iterates an array copy of Milestones taken here, so the loop works over a fixed set.
            foreach (var m in stats.Milestones.ToArray())
            {
                var sm = s.Add("Milestone", m.EventUniqueID.ToString());
                // ClientTime is written through ToServerTime and read back with DateTime.Parse.
                sm.Write("ClientTime", m.ClientTime.ToServerTime());
                sm.Write("SessionID", m.SessionID.ToString());
                sm.Write("SessionCount", m.SessionCount.ToString());
                sm.Write("Version", m.Version);
                sm.Write("Locale", m.Locale);
                sm.Write("Experiment", m.Experiment.ToString());
                sm.Write("BootTime", m.BootTime.ToString());
                sm.Write("Milestone", m.Milestone);
                sm.Write("Argument1", m.Argument1);
                sm.Write("Argument2", m.Argument2);
            }

            foreach (var tr in stats.Traces)
            {
                s.Add("Trace", tr.Item1).Write("Contents", tr.Item2);
            }
            var xml = s.GetXML();
            _localDb.Write("", "Stats", date.ToStorageStringDate(), xml);
        }

        /// <summary>
        /// Loads the status list on first use; SetServerFileChangedUTC shares it. Returns null when
        /// no record matches both folder and filename.
        /// </summary>
        public DateTime? GetServerFileChangedUTC(string Folder, string Filename)
        {
            if (_serverFileStatus == null)
            {
                _serverFileStatus = LoadServerFileStatus();
            }
            var x = _serverFileStatus.Where(f => f.Folder == Folder && f.Filename == Filename).FirstOrDefault();
            return x?.ChangedUTC;
        }

        /// <summary>
        /// A non-null time adds or updates the record, and null removes it. The list is rewritten
        /// only when something changes: setting the same time again, or clearing a file with no
        /// record, returns without writing.
        /// </summary>
        public void SetServerFileChangedUTC(string Folder, string Filename, DateTime? ChangedUTC)
        {
            if (_serverFileStatus == null)
            {
                _serverFileStatus = LoadServerFileStatus();
            }
            var x = _serverFileStatus.Where(f => f.Folder == Folder && f.Filename == Filename).FirstOrDefault();
            if (ChangedUTC != null)
            {
                if (x == null)
                {
                    x = new SyncFileStatus { Folder = Folder, Filename = Filename };
                    _serverFileStatus.Add(x);
                }
                if (x.ChangedUTC == ChangedUTC)
                {
                    return;
                }
                x.ChangedUTC = ChangedUTC.Value;
            }
            else
            {
                if (x == null)
                {
                    return;
                }
                _serverFileStatus.Remove(x);
            }
            SaveServerFileStatus(_serverFileStatus);
        }

        /// <summary>
        /// Records whose ChangedUTC fails to parse are dropped. RoundtripKind keeps the
        /// DateTimeKind indicated by the stored text instead of converting it to local time.
        /// </summary>
        List<SyncFileStatus> LoadServerFileStatus()
        {
            List<SyncFileStatus> data = new List<SyncFileStatus>();
            var xml = _localDb.Read("ServerFileStatus", "ServerFileStatus", "All");
            if (!string.IsNullOrEmpty(xml))
            {
                var s = Serializer.FromXML(xml);
                if (s != null)
                {
                    foreach (var f in s.Select("File"))
                    {
                        DateTime d;
                        if (DateTime.TryParse(f.Read("ChangedUTC"), null, System.Globalization.DateTimeStyles.RoundtripKind, out d))
                        {
                            data.Add(new SyncFileStatus() { Filename = f.Key, Folder = f.Read("Folder"), ChangedUTC = d });
                        }
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Each file is keyed by its filename, with the folder as a child value.
        /// LoadServerFileStatus reads this shape, and lookups match on both.
        /// </summary>
        public void SaveServerFileStatus(List<SyncFileStatus> data)
        {
            var s = new Serializer("ServerFileStatus", "All");
            foreach (var f in data)
            {
                s.Add("File", f.Filename)
                    .Write("Folder", f.Folder)
                    .Write("ChangedUTC", f.ChangedUTC.ToStorageStringFullExtended());
            }
            var xml = s.GetXML();
            _localDb.Write("ServerFileStatus", "ServerFileStatus", "All", xml);
        }
    }
}
