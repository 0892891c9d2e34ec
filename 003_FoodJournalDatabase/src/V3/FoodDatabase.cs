/*
 * Loads a per-culture food database from an encrypted file, keeps its sections as raw delimited
 * strings and answers lookups by scanning those strings by character offset. Load or Instance
 * builds the shared object. The constructor picks the full file or falls back to the short one,
 * reads it through MDBFile, unpacks bundled thumbnails when the thumbnail folder holds few files,
 * and takes the nutrition key list from the data section. Searches go through GetSearchTerms,
 * which builds a SpellCorrector on first use, then Find or GetCommonItems. Those yield IndexRecord
 * values whose DataPos offsets ItemFromIndexRecord uses to parse a FoodItem from the data section.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FoodJournal.Framework.Models;

using System.IO;
using System.Reflection;
using System.IO.Compression;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using System.Security.Cryptography;
using FoodJournal.Framework.Utils;

using FoodJournal.Framework.Logging;

namespace FoodJournal.Database.V3
{
    public class FoodDatabase
    {
        /// <summary>
        /// Database code from GetDBCulture; it is also part of the file name and therefore of the
        /// decryption password.
        /// </summary>
        public string DB;
        /// <summary>
        /// Ends up true only when the full file was found and loaded, because the constructor
        /// clears it whenever IsValid is false.
        /// </summary>
        public bool IsFullDB;

        /// <summary>
        /// Raw sections copied from the decoded file, with records separated by RECORDDELIMIT and
        /// fields by FIELDDELIMIT; the query methods work on offsets into these strings, so they
        /// must not be rewritten.
        /// </summary>
        public string meals;
        public string index;
        public string data;
        public string alphabet;
        public string dictionary;
        /// <summary>
        /// Built by GetSearchTerms on first use from dictionary and alphabet, then reused for later
        /// queries.
        /// </summary>
        SpellCorrector spellCorrector;
        /// <summary>
        /// Field names taken from the second line of data; NutritionInfo.Read receives them
        /// together with each item's nutrition field.
        /// </summary>
        public string[] fullNutritionKeys;

        const char RECORDDELIMIT = '\n';
        const char FIELDDELIMIT = '\t';

        static FoodDatabase instance;
        /// <summary>
        /// Creates a non-full database on first use and, unlike Load, caches it even when it is not
        /// valid.
        /// </summary>
        public static FoodDatabase Instance
        {
            get { return instance ?? (instance = new FoodDatabase(false)); }
        }

        /// <summary>
        /// Drops the cache so the next Instance or Load reads the file again.
        /// </summary>
        public static void Reset()
        {
            instance = null;
        }

        /// <summary>
        /// Reuses the cache only if it is valid and, when RequireFull is set, full. Otherwise it
        /// builds a new object and caches it only if valid, so a failed load still returns an
        /// object whose IsValid is false. Example: a cached short database with RequireFull true
        /// triggers a fresh load, which replaces the cache if it succeeds.
        /// </summary>
        public static FoodDatabase Load(bool RequireFull)
        {
            if (instance != null && (!RequireFull || instance.IsFullDB) && instance.IsValid)
                return instance;

            var db = new FoodDatabase(RequireFull);
            if (db.IsValid)
                instance = db;
            return db;
        }

        public static string GetDBCulture()
        {
            // Maps the current culture name to a database code, passing "en" as the second
            // argument to the mapping.
            return CultureToDB.Map(IOCContainer.Resolve<ILocalize>().GetCurrentCultureInfo().Name, "en");
        }

        /// <summary>
        /// Example: full false and db "en" give "fooddb-en-short". The constructor appends ".mdb",
        /// and MDBFile.Read uses the name without extension as the key password.
        /// </summary>
        public static string GetDBFilename(bool full, string db)
        {
            return "fooddb-"+db+(full?"":"-short");
        }

        /// <summary>
        /// Does not throw: any failure is logged, leaves IsValid false and may leave the string
        /// fields null. IsFullDB is then forced to false.
        /// </summary>
        FoodDatabase(bool requirefull)
        {
            var session = IOCContainer.Resolve<ISessionService>();
            session.RecordTrace("FoodDatabase.ctor", offUI: true);
            try
            {
                DB = GetDBCulture();
                var folder = IOCContainer.Resolve<ISystemPath>().GetFoodDBFolder();
                var filename = GetDBFilename(true, DB);
                var fullpath = Path.Combine(folder, filename + ".mdb");
                // Assumes the full file. When a full file is required, the path stays on it even
                // if it is missing, which leaves IsValid false.
                IsFullDB = true;

                if (!requirefull && !File.Exists(fullpath))
                {
                    filename = GetDBFilename(false, DB);
                    fullpath = Path.Combine(folder, filename + ".mdb");
                    IsFullDB = false;
                }

                if (File.Exists(fullpath))
                {
                    var thumbfolder = IOCContainer.Resolve<ISystemPath>().GetThumbnailFolder();
                    // Counts the files already present; below 1200 the bundled zip is unpacked,
                    // and existing files are skipped, so repeated runs only fill gaps.
                    var ctimages = Directory.GetFiles(thumbfolder).Length;

                    // Runs before the thumbnail step, so a file that fails to decode also skips
                    // the unpacking.
                    var contents = MDBFile.Read(folder, filename);

                    if (ctimages < 1200)
                    {
                        var stream = ResourceLoader.GetEmbeddedResourceStream(typeof(ResourceLoader).GetTypeInfo().Assembly, "thumbnails.zip");
                        using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
                        {
                            foreach (var entry in archive.Entries)
                            {
                                // Only the entry's Name is used, so entries from different zip
                                // folders that share a name are written to one file, and the first
                                // one written wins.
                                var filepath = Path.Combine(thumbfolder, entry.Name);
                                if (!File.Exists(filepath))
                                {
                                    using (var ofile = new FileStream(filepath, FileMode.Create))
                                    using (var istream = archive.GetEntry(entry.FullName).Open())
                                        istream.CopyTo(ofile);
                                }
                            }
                        }
                    }

                    meals = contents.meals;
                    index = contents.index;
                    data = contents.data;
                    alphabet = contents.alphabet;
                    dictionary = contents.dictionary;

                    // The nutrition keys are the second line of data, between its first and second
                    // RECORDDELIMIT, separated by '|'. Example: data "h\nkcal|fat\n..." gives
                    // ["kcal", "fat"].
                    var first = data.IndexOf(RECORDDELIMIT) + 1;
                    var second = data.IndexOf(RECORDDELIMIT, first);
                    fullNutritionKeys = data.Substring(first, second - first).Split('|');
                    // Set after every section and the key list are in place, so a valid object
                    // always has them.
                    IsValid = true;
                }
            }
            catch(Exception ex)
            {
                Logger.Warning(ex, ".ctor");
            }
            IsFullDB = IsFullDB && IsValid;
            session.RecordTrace("FoodDatabase.ctor D", offUI: true);
        }
        public bool IsValid;

        /// <summary>
        /// Meal lines are grouped by a leading meal character, the first character of the period's
        /// name. The scan jumps to the first line starting with that character and a tab, then
        /// walks forward while lines still begin with it. Only five-field lines are yielded, with
        /// rank set to the line offset divided by the index length.
        /// </summary>
        public IEnumerable<IndexRecord> GetCommonItems(Period period)
        {
            if (meals == null)
                yield break;

            char Meal = period.ToString()[0];
            int MealItemFieldCount = 5;
            int pos = meals.IndexOf(string.Format("{0}{1}{2}", RECORDDELIMIT, Meal, FIELDDELIMIT)) + 1;
            float indexlength = index.Length;

            while (pos < meals.Length && meals[pos] == Meal)
            {
                var endofrecord = meals.IndexOf(RECORDDELIMIT, pos);
                var fields = meals.Substring(pos, endofrecord - pos).Split(FIELDDELIMIT);
                if (fields.Length == MealItemFieldCount)
                    yield return new IndexRecord(fields, true, pos, pos / indexlength);
                pos = endofrecord + 1;
            }
        }

        /// <summary>
        /// Walks every meal line and collects lower-cased names. Each meal code may add at most
        /// UnlockedCommonPerMeal new names, or 6000 when that setting is not positive. A name
        /// already added under another meal is not counted again. Example: limit 2 and lines for
        /// meal A naming x, y and z give {x, y}.
        /// </summary>
        public HashSet<string> GetUnlockedCommonItems()
        {
            var ret = new HashSet<string>();
            if (meals == null)
                return ret;

            int UnlockedCommonPerMeal = StaticSettings.UnlockedCommonPerMeal > 0 ? StaticSettings.UnlockedCommonPerMeal : 6000;
            var unlockCount = new Dictionary<string, int>();
            // Scanning starts after the first RECORDDELIMIT, so the first line of meals is never
            // read as a record.
            int pos = meals.IndexOf(string.Format("{0}", RECORDDELIMIT)) + 1;
            while (pos < meals.Length)
            {
                var endofrecord = meals.IndexOf(RECORDDELIMIT, pos);
                var fields = meals.Substring(pos, endofrecord - pos).Split(FIELDDELIMIT);

                if (fields.Length == 5) // meal item
                {
                    var meal = fields[0];
                    int currentcount;
                    if (!unlockCount.TryGetValue(meal, out currentcount))
                        currentcount = 0;

                    if (currentcount < UnlockedCommonPerMeal)
                    {
                        var name = fields[1].ToLower();
                        if (!ret.Contains(name))
                        {
                            ret.Add(name);
                            unlockCount[meal] = currentcount + 1;
                        }
                    }
                }

                pos = endofrecord + 1;
            }

            return ret;
        }

        /// <summary>
        /// Splits the lower-cased query on spaces and adds spelling alternatives for each word:
        /// every one-edit word for all terms first, then every two-edit word. Exact dictionary
        /// matches at distance 0 are not added. On failure the warning records spellstep (0 while
        /// building the corrector, 1 or 2 for the pass), and the terms gathered so far are still
        /// returned.
        /// </summary>
        public SearchTerms GetSearchTerms(string Query)
        {
            int spellstep = 0;
            var words = Query.ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var ret = new SearchTerms(words);
            try
            {
                if (spellCorrector == null)
                {
                    // Dictionary words are tab-separated; empty entries are dropped, so
                    // consecutive tabs add no empty word.
                    var dictwords = new HashSet<string>(dictionary.Split(new[] { FIELDDELIMIT }, StringSplitOptions.RemoveEmptyEntries));
                    spellCorrector = new SpellCorrector(dictwords, alphabet);
                }

                spellstep = 1;
                for (int i = 0; i < words.Count; i++)
                {
                    var Term = words[i];
                    foreach (var edit in spellCorrector.ValidEdits(Term))
                    {
                        if (edit.minedits == 1)
                            ret.AddEdit(i, edit.word, 1);
                    }
                }

                // This pass calls ValidEdits again for the same words, and SpellCorrector returns
                // its cached lists instead of recomputing them.
                spellstep = 2;
                for (int i = 0; i < words.Count; i++)
                {
                    var Term = words[i];
                    foreach (var edit in spellCorrector.ValidEdits(Term))
                    {
                        if (edit.minedits == 2)
                            ret.AddEdit(i, edit.word, 2);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warning(new Exception("problem with GetSearchTerms", ex), "pos", spellstep.ToString(), "GetSearchTerms");
            }

            return ret;
        }

        /// <summary>
        /// Merges the case-insensitive occurrences of all terms in the index in text order. Each
        /// term keeps its next match offset in termpos, and each round takes the smallest, up to
        /// maxcountperterm hits per term. A line matched by several terms, or several times, is
        /// yielded once per match. The rank is the line offset divided by the index length, so
        /// earlier lines get smaller values.
        /// </summary>
        public IEnumerable<IndexRecord> Find(string[] terms, int maxcountperterm)
        {
            var termpos = new int[terms.Length];
            int MealItemFieldCount = 5;
            int pos = index.IndexOf(RECORDDELIMIT) + 1;
            int[] countperterm = new int[terms.Length];
            float indexlength = (float)index.Length;

            do
            {
                int minpos = int.MaxValue - 1;
                int minterm = -1;

                for (int i = 0; i < terms.Length; i++)
                {
                    // Only terms whose stored match lies behind pos are searched again. A term
                    // with no further match stores -1 and is never searched again.
                    if (termpos[i] >= 0 && termpos[i] < pos)
                        termpos[i] = index.IndexOf(terms[i], pos, System.StringComparison.CurrentCultureIgnoreCase);

                    if ((countperterm[i] < maxcountperterm) && (termpos[i] > 0) && (termpos[i] < minpos))
                    {
                        minterm = i;
                        minpos = termpos[i];
                    }
                }

                // Stops once every term has either reached its quota or run out of matches.
                if (minterm == -1)
                    yield break;

                countperterm[minterm]++;
                // Moving pos one past the match puts this term's stored offset behind pos, so only
                // this term is searched again in the next round.
                pos = minpos + 1;

                // bfirst is the start of the matched line, bsecond the last tab at or before the
                // match and sfirst the line end. The line is used only when no tab precedes the
                // match on that line, so the match lies in the first field, and when the line ends
                // with RECORDDELIMIT.
                var bfirst = index.LastIndexOf(RECORDDELIMIT, pos) + 1;
                var bsecond = index.LastIndexOf(FIELDDELIMIT, pos);
                var sfirst = index.IndexOf(RECORDDELIMIT, pos);
                if (bsecond < bfirst && sfirst > bfirst)
                {
                    var fields = index.Substring(bfirst, sfirst - bfirst).Split(FIELDDELIMIT);
                    if (fields.Length == MealItemFieldCount)
                        yield return new IndexRecord(fields, false, bfirst, bfirst / indexlength);
                }

            } while (pos < index.Length);
        }

        /// <summary>
        /// Parses the data line at record.DataPos: field 0 is the source ID, field 1 the serving
        /// sizes and field 2 the nutrition values, read against fullNutritionKeys. When fields 1 or
        /// 2 are missing, ServingSizes or Nutrition is non-null but left unread.
        /// </summary>
        public FoodItem ItemFromIndexRecord(IndexRecord record)
        {
            var pos = record.DataPos;
            var end = data.IndexOf(RECORDDELIMIT, pos);
            var str = data.Substring(pos, end - pos);

            var ret = new FoodItem(record.Name) { Image = record.Image };

            var fields = str.Split(FIELDDELIMIT);
            ret.SourceID = fields[0];
            if (ret.ServingSizes == null)
                ret.ServingSizes = new ServingSizeCollection();
            if (fields.Length > 1)
                ret.ServingSizes.Read(fields[1]);

            if (ret.Nutrition == null)
                ret.Nutrition = new NutritionInfo();
            if (fields.Length > 2)
                ret.Nutrition.Read(fields[2], fullNutritionKeys);

            return ret;
        }
    }

    /// <summary>
    /// One five-field line. Meal lines hold meal, name, rating, image and data offset; index lines
    /// hold name, brand, rating, image and data offset.
    /// </summary>
    public struct IndexRecord
    {
        public string Meal;
        public string Name;
        public string Brand;
        public QualityRating Rating;
        public float Rank;
        public string Image;
        public int DataPos;
        public string LockID;

        public IndexRecord(string[] fields, bool MealItem, int IndexPos, float rank)
        {
            // Any other field count gives a record with every field empty or zero.
            if (fields.Length != 5)
            {
                Name = null;
                Meal = null;
                Brand = null;
                Rating = 0;
                Rank = 0;
                Image = null;
                DataPos = 0;
                LockID = null;
            }
            else
            {
                if (MealItem)
                {
                    Meal = fields[0];
                    Name = fields[1];
                    Brand = null;
                }
                else
                {
                    Meal = null;
                    Name = fields[0];
                    Brand = fields[1];

                    // An empty brand becomes null, so nothing is appended to the name.
                    if (Brand != null && Brand.Length == 0)
                        Brand = null;
                }

                Rating = QualityRatingExtensions.ParseQualityRatingKey(fields[2]);
                Rank = rank;
                Image = fields[3];
                DataPos = Ints.ParseStorage(fields[4]);

                // The lock group is the picture code (or the line offset when there is no image)
                // plus LockSeed, modulo the group count, which is 6 when LockedTop is 1 or less.
                // LockID is built before the brand is appended, so it holds the bare name.
                // Example: image "c1" gives 13; with LockSeed 0 and 6 groups that is 1, so LockID
                // is "1|name".
                var lockid = IndexRecord.PictureToLockID(Image, IndexPos) + StaticSettings.LockSeed;
                var nLockGroups = StaticSettings.LockedTop;
                if (nLockGroups <= 1)
                    nLockGroups = 6;

                lockid %= nLockGroups;
                this.LockID = string.Format("{0}|{1}", lockid, Name);

                if (Name != null && Name.Length == 0)
                    Name = null;

                if (Name != null && Brand != null)
                    Name += " (" + Brand + ")";
            }
        }

        /// <summary>
        /// Maps a first character that is a digit or lower-case letter to 1 to 36 and any other
        /// character to 0. Without a picture it returns the line offset.
        /// </summary>
        public static int PictureToLockID(string picture, int IndexPos)
        {
            if (!string.IsNullOrEmpty(picture))
            {
                var piccode = picture[0];
                return "0123456789abcdefghijklmnopqrstuvwxyz".IndexOf(piccode) + 1;
            }

            return IndexPos;
        }
    }
}
