/*
 * Turns image-recognition scores into food suggestions, using a food database file chosen by
 * culture and vision platform. A lazily created singleton reads the file, hands its labels and
 * models to the injected vision service, and keeps the remaining tab-and-newline record text,
 * whose second line lists the nutrition field names. Predict sends an image to the service, whose
 * callback feeds PredictionToFoodList. That method merges the scores into a rolling list of
 * recently seen labels and passes the records for those labels to the caller's action.
 * RecordsForKey finds and caches a label's records, and ItemFromVisionRecord turns one record into
 * a FoodItem.
 */
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FoodJournal.Database.Vision
{
    public class VisionDatabase
    {
        public string DB;
        /// <summary>
        /// Record text from the database file; it stays null when reading fails or the service
        /// rejects the models, which is what IsValid checks.
        /// </summary>
        public string vdata;
        /// <summary>
        /// Field names taken from the second line of vdata, used to interpret each record's
        /// nutrition field.
        /// </summary>
        public string[] fullNutritionKeys;

        public IVisionService visionService;
        /// <summary>
        /// Only the ten highest-scoring labels of each prediction are considered.
        /// </summary>
        const int MaxNumberOfLabels = 10;
        /// <summary>
        /// RecordsForKey returns at most this many records for one label.
        /// </summary>
        const int MaxRecordsPerLabel = 5;
        public bool IsValid
        {
            get { return vdata != null; }
        }

        const char RECORDDELIMIT = '\n';
        const char FIELDDELIMIT = '\t';

        static VisionDatabase instance = null;

        /// <summary>
        /// Creates the instance on first use even if it turns out invalid; Load replaces such an
        /// instance only with a valid one.
        /// </summary>
        public static VisionDatabase Instance { get { return instance ?? (instance = new VisionDatabase()); } }

        /// <summary>
        /// Returns true when a valid instance is already loaded or a new one loads from an existing
        /// file; a failed load leaves the previous instance in place.
        /// </summary>
        public static bool Load()
        {
            if (instance != null && instance.IsValid)
                return true;
            if (!Exists())
                return false;
            var db = new VisionDatabase();
            if (db.IsValid)
            { 
                instance = db;
                return true;
            }
            return false;
        }

        public static string GetDBCulture()
        {
            return CultureToDB.Map(IOCContainer.Resolve<ILocalize>().GetCurrentCultureInfo().Name, "en");
        }

        static string GetDBFilename(string db, string visionplatform)
        {
            // For example, db "en" and platform "x" give "fooddb-en-x"; Exists appends ".vdb" to
            // this name.
            return string.Format("fooddb-{0}-{1}", db, visionplatform);
        }

        public static bool Supported
        {
            // False when the platform reports no vision platform, because GetDBFilename then
            // returns a null folder.
            get { return GetDBFilename().dbFolder != null; }
        }

        public static bool Exists()
        {
            var dbname = GetDBFilename();
            if (dbname.dbFolder == null)
                return false;
            string fname = Path.Combine(dbname.dbFolder, dbname.dbFile + ".vdb");
            return File.Exists(fname);
        }

        public static (string dbFolder, string dbFile) GetDBFilename()
        {
            var db = GetDBCulture();
            var visionplatform = IOCContainer.Resolve<IPlatform>().VisionPlatform;
            if (visionplatform == null)
                return (null, null);
            var folder = IOCContainer.Resolve<ISystemPath>().GetFoodDBFolder();
            return (folder, GetDBFilename(db, visionplatform));
        }

        /// <summary>
        /// Vision can handle 10 keys at any one time.
        /// Cache top 5 for each key
        /// </summary>
        List<predictionline> CurrentPrediction = new List<predictionline>();
        /// <summary>
        /// One slot of the rolling prediction. A Key of "-" marks an emptied slot that stays in the
        /// list for reuse.
        /// </summary>
        class predictionline
        {
            public string Key;
            public DateTime LastDetected;
            public float TopScore;
        }
        ConcurrentDictionary<string, List<VisionRecord>> visionrecords = new ConcurrentDictionary<string, List<VisionRecord>>();

        /// <summary>
        /// Private constructor to only allow Instance to be used
        /// </summary>
        VisionDatabase()
        {
            ISessionService session = IOCContainer.Resolve<ISessionService>();
            session.RecordTrace("VisionDatabase.ctor");
            // The file read and model loading below run synchronously inside the constructor.
            session.AssertNotOnUIThread(".ctor");
            try
            {
                var dbname = GetDBFilename();
                var vdbFileContents = VDBFile.Read(dbname.dbFolder, dbname.dbFile);
                visionService = IOCContainer.Resolve<IVisionService>();
                // If the service rejects the models, vdata stays null and the instance is invalid.
                if (visionService.ReadModels(vdbFileContents.labels, vdbFileContents.models))
                {
                    vdata = vdbFileContents.vdata;
                    // The header is the second line: for "v\na|b\n..." the text between the first
                    // and second newline, "a|b", splits into keys a and b.
                    int headerstart = vdata.IndexOf(RECORDDELIMIT) + 1;
                    int subheaderstart = vdata.IndexOf(RECORDDELIMIT, headerstart);
                    fullNutritionKeys = vdata.Substring(headerstart, subheaderstart - headerstart)
                        .Split('|');
                }
            } catch (Exception ex)
            {
                Logger.Warning(ex);
                // Any failure while reading leaves the instance invalid instead of propagating.
                vdata = null;
            }
            session.RecordTrace("FoodDatabase.ctor D");
            return;
        }

        public void Clear()
        {
            // With no slots left, the next prediction uses its own top score as the threshold.
            CurrentPrediction.Clear();
        }

        const int predictiontimeoutMS = 5000;
        const int emptylinetimeoutMS = 0;

        /// <summary>
        /// Score a label needs to take a slot once the rolling list has any slots.
        /// </summary>
        const float predictionthreshold = 0.8f;

        public void Predict(byte[] image, Action<IEnumerable<VisionRecord>> action)
        {
            try
            {
                // Exceptions from the service call itself are logged; the results arrive through
                // the callback.
                visionService.Predict(image, result =>
                {
                    PredictionToFoodList(result, action);
                });
            } catch(Exception ex)
            {
                Logger.Warning(ex);
            }

        }
        public void PredictionToFoodList(IEnumerable<(string Key, float Score)> prediction, Action<IEnumerable<VisionRecord>> action)
        {
            try
            {
                var predictions = prediction.OrderByDescending(p => p.Score).Take(MaxNumberOfLabels).ToList();
                // This is a new list over the same predictionline objects, so the edits below also
                // change the slots of CurrentPrediction before the list is replaced.
                var tmpPrediction = new List<predictionline>(CurrentPrediction);

                // Both cutoffs are the time five seconds ago; a slot last detected before that
                // counts as stale.
                var replacetimeout = DateTime.Now.Subtract(TimeSpan.FromMilliseconds(predictiontimeoutMS));
                var predictiontimeout = DateTime.Now.Subtract(TimeSpan.FromMilliseconds(predictiontimeoutMS));

                foreach(var p in tmpPrediction)
                {
                    if(p.LastDetected < predictiontimeout)
                    {
                        p.Key = "-";
                        p.TopScore = 0;
                    }
                }
                // On an empty list only the best label passes: scores 0.6 and 0.3 give threshold
                // 0.6, so only the first label gets a slot. An empty prediction makes Max throw,
                // which the catch logs without calling action.
                var threshold = tmpPrediction.Count == 0 ? predictions.Max(l => l.Score) : predictionthreshold;

                foreach(var p in predictions)
                {
                    if(p.Score >= threshold)
                    {
                        var key = p.Key;
                        // Prefer the slot that already holds this label, then any stale slot, and
                        // only then a new slot.
                        var val = tmpPrediction.FirstOrDefault(c => c.Key == key);
                        if (val == null)
                            val = tmpPrediction.FirstOrDefault(c => c.LastDetected < replacetimeout);
                        if (val == null)
                            tmpPrediction.Add(val = new predictionline());
                        // The same label keeps its best score, while a reused slot takes the new
                        // score.
                        if (val.Key == key)
                            val.TopScore = Math.Max(val.TopScore, p.Score);
                        else
                            val.TopScore = p.Score;
                        val.Key = key;
                        val.LastDetected = DateTime.Now;
                    }
                }
                int i = 0;
                // Fills each stale slot with the highest-scoring fresh slot after it, then blanks
                // that source. Fresh labels thus move toward the front, and the blanked source,
                // now stale, can be filled in turn.
                foreach (var th in tmpPrediction)
                {
                    if (th.LastDetected < replacetimeout)
                    {
                        var val = tmpPrediction.Skip(i).OrderByDescending(c2 => c2.TopScore).FirstOrDefault(c2 => c2.Key != "-" && c2.LastDetected > predictiontimeout);

                        if (val != null)
                        {
                            th.Key = val.Key;
                            th.LastDetected = val.LastDetected;
                            th.TopScore = val.TopScore;
                            val.Key = "-";
                            val.LastDetected = default(DateTime);
                            val.TopScore = 0;
                        }
                    }
                    i++;
                }
                CurrentPrediction = tmpPrediction;
                // Records follow slot order, with up to MaxRecordsPerLabel records for each label.
                action(CurrentPrediction.Where(c => c.Key != "-").SelectMany(c => RecordsForKey(c.Key)));
                return;
            } catch (Exception ex)
            {
                // On error the failure is logged and action is not called.
                Logger.Warning(ex);
                return;
            }
        }

        public List<VisionRecord> RecordsForKey(string key)
        {
            List<VisionRecord> ret;
            // Lookups are cached per key, including keys that found no records.
            if (visionrecords.TryGetValue(key, out ret))
                return ret;

            ret = new List<VisionRecord>();
            // The +1 turns a miss (-1) into 0, which fails the loop test. A match is any line whose
            // first field is the key.
            int keystart = vdata.IndexOf("\n" + key + FIELDDELIMIT) + 1;
            // Besides misses, matches that start within the first ten characters are skipped.
            while (keystart > 10 && ret.Count < MaxRecordsPerLabel)
            {
                int recordend = vdata.IndexOf(RECORDDELIMIT, keystart);
                // A record runs from its line start to the next newline and splits on tabs; its
                // start offset is passed to VisionRecord.
                string[] data = vdata.Substring(keystart, recordend - keystart).Split(FIELDDELIMIT);
                var rec = new VisionRecord(data, keystart);
                ret.Add(rec);
                // Searching from the current line's start skips the newline just before it, so
                // this finds the next line for the same key.
                keystart = vdata.IndexOf("\n" + key + FIELDDELIMIT, keystart) + 1;
            }
            // If another thread cached this key first, TryAdd fails and this call still returns
            // its own list.
            visionrecords.TryAdd(key, ret);
            return ret;
        }

        public FoodItem ItemFromVisionRecord(VisionRecord record)
        {
            // Records without a name produce no item.
            if(string.IsNullOrEmpty(record.Name))
                return null;

            FoodItem f = new FoodItem(record.Name);
            f.Image = record.Image;
            // Joins key and ID, so key "k" with ID 3 gives "k-3".
            f.SourceID = string.Format("{0}-{1}", record.Key, record.ID);

            if (f.ServingSizes == null)
                f.ServingSizes = new ServingSizeCollection();


            if(!string.IsNullOrEmpty(record.Weights))
            {
                f.ServingSizes.Read(record.Weights);
            }

            if (f.Nutrition == null)
                f.Nutrition = new NutritionInfo();
            if (!string.IsNullOrEmpty(record.Nutrition))
            {
                // Nutrition values are read against the field names from the file's header line.
                f.Nutrition.Read(record.Nutrition, fullNutritionKeys);
            }
            return f;
        }
    }
}
