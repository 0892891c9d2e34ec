/*
 * Defines the fixed catalogue of nutrients the journal tracks, and the lookups over it. The static
 * constructor builds one shared instance per pair of enum members (a short code and a full name).
 * It indexes these instances by code, by name and by enum value, takes the placeholder None out of
 * All, and registers extra alias names. GetByKey and GetByName resolve stored keys to these shared
 * instances, creating and caching a unit-less point for any name not yet known. Each point records
 * which total it adds into, and TotalSets groups points by that total, while unit texts are chosen
 * per language code and cached.
 */
namespace FoodJournal.Framework.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class NutritionPoint
    {
        /// <summary>
        /// Members come in pairs, a short code followed by its full name. The static constructor
        /// requires every member to match some catalogue entry's code or name, and throws
        /// otherwise, so a new nutrient needs both members and an entry in the list.
        /// </summary>
        public enum NP
        {
            N0,
            None,
            EC,
            Calories,
            EK,
            KiloJoule,
            GM,
            TotalKnownGram,
            TM,
            TotalVitaminsAndMinerals,
            TF,
            TotalFat,
            FS,
            SaturatedFat,
            FP,
            PolyunsaturatedFat,
            FM,
            MonounsaturatedFat,
            FT,
            TransFat,
            CH,
            Cholesterol,
            SO,
            Sodium,
            PO,
            Potassium,
            TC,
            TotalCarbs,
            CF,
            DietaryFiber,
            CS,
            Sugars,
            CN,
            NetCarbs,
            PR,
            Protein,
            VA,
            VitaminA,
            VC,
            VitaminC,
            VD,
            VitaminD,
            B6,
            VitaminB6,
            BT,
            VitaminB12,
            CA,
            Calcium,
            FE,
            Iron,
            MG,
            Magnesium,
            ET,
            Ethanol,
            WA,
            Water,
            CE,
            Caffeine,
            VE,
            VitaminE,
            VK,
            VitaminK,
            B1,
            Thiamin,
            B2,
            Riboflavin,
            B3,
            Niacin,
            B9,
            Folate,
            B5,
            PantothenicAcid,
            PH,
            Phosphorus,
            ZN,
            Zinc,
            SE,
            Selenium,
            CU,
            Copper,
            MN,
            Manganese,
            CI,
            Choline,
            X1,
            Phenylalanine
        }

        /// <summary>
        /// Only calories, kJ, gram, milligram and microgram have unit texts. For none, IU, percent
        /// and Unknown, ValidUnitTexts returns null and no unit is shown.
        /// </summary>
        public enum NPUnit
        {
            none,
            calories,
            kJ,
            gram,
            milligram,
            microgram,
            IU,
            percent,
            Unknown
        }

        /// <summary>
        /// Only Vita and Mine change anything: the enum-based constructor uses them to set
        /// DisplayOrder.
        /// </summary>
        private enum CAT
        {
            Ener,
            Carb,
            Fats,
            Prot,
            Vita,
            Mine,
            Ster,
            Othe
        }

        public string TwoLetter;
        public string Name;
        public NPUnit Unit;
        /// <summary>
        /// The total this point adds into. A point that is its own total names itself here, and
        /// TotalSets leaves that self entry out of the total's contributors.
        /// </summary>
        public NP ContributesTo;
        public int DisplayOrder;
        public string LocalizedText;

        /// <summary>
        /// Cache of unit text per language code and then per unit, filled lazily by GetUnitText. A
        /// null result is cached as well.
        /// </summary>
        private static Dictionary<string, Dictionary<NPUnit, string>> units = new Dictionary<string, Dictionary<NPUnit, string>>();

        /// <summary>
        /// Points created by GetByName have no code, so their key falls back to the name.
        /// </summary>
        public string Key => TwoLetter ?? Name;

        /// <summary>
        /// Both members of a pair map to the same point; for example, NP.FS and NP.SaturatedFat
        /// give one instance.
        /// </summary>
        static Dictionary<NP, NutritionPoint> ByNP;
        /// <summary>
        /// Keyed by code text such as "TF". It holds every catalogue entry, including "N0" for
        /// None.
        /// </summary>
        static Dictionary<string, NutritionPoint> ByTwoLetter;
        /// <summary>
        /// Keyed case-sensitively by full name. It also holds the alias names and any point
        /// GetByName creates on demand.
        /// </summary>
        static Dictionary<string, NutritionPoint> ByName;

        /// <summary>
        /// Stores the enum members as their text and derives DisplayOrder: 0 by default, 1 for
        /// vitamins, 2 for minerals other than Sodium and Potassium, 3 for Phenylalanine, and 99
        /// for the two grand totals. The checks run in this order, so a later match wins.
        /// TotalKnownGram is in CAT.Othe and gets 99 only through the name check.
        /// </summary>
        private NutritionPoint(CAT Category, NutritionPoint.NP TwoLetter, NutritionPoint.NP Name, NPUnit Unit, NP ContributesTo)
        {
            this.TwoLetter = TwoLetter.ToString();
            this.Name = Name.ToString();
            this.Unit = Unit;
            this.ContributesTo = ContributesTo;

            this.DisplayOrder = 0;
            if (Category == CAT.Vita)
                this.DisplayOrder = 1;
            if (Category == CAT.Mine && Name != NP.Sodium && Name != NP.Potassium)
                this.DisplayOrder = 2;
            if (Name == NP.Phenylalanine)
                this.DisplayOrder = 3;
            if (Name == NP.TotalKnownGram || Name == NP.TotalVitaminsAndMinerals)
                this.DisplayOrder = 99;
        }

        /// <summary>
        /// Used for names outside the catalogue. ContributesTo stays at the first enum member N0
        /// and DisplayOrder at 0, and the category argument is not stored.
        /// </summary>
        private NutritionPoint(CAT Category, string TwoLetter, string Name, NPUnit Unit)
        {
            this.TwoLetter = TwoLetter;
            this.Name = Name;
            this.Unit = Unit;
        }

        /// <summary>
        /// Catalogue points in declaration order, without None. It is the same list instance the
        /// static constructor builds.
        /// </summary>
        public static List<NutritionPoint> All;

        /// <summary>
        /// Calories, TotalFat, Cholesterol, Sodium, TotalCarbs and Protein, in that order.
        /// </summary>
        public static List<NutritionPoint> CoreSet;

        /// <summary>
        /// The placeholder point. It stays reachable by name "None" and code "N0" even though All
        /// leaves it out.
        /// </summary>
        public static NutritionPoint None;

        public static NutritionPoint Calories;

        public static NutritionPoint KiloJoule;

        public static NutritionPoint TotalFat;

        public static NutritionPoint TotalCarbs;

        public static NutritionPoint Protein;

        /// <summary>
        /// The Ethanol point under another field name.
        /// </summary>
        public static NutritionPoint Alcohol;

        public static NutritionPoint SaturatedFat;

        public static NutritionPoint DietaryFiber;

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Falls back to Name while LocalizedText is null.
        /// </summary>
        public string GetLocalizedText()
        {
            return LocalizedText ?? Name;
        }

        /// <summary>
        /// Each array holds one text per language group: index 0 is the default, 1 is picked for
        /// "zt" and "zh", 2 for "ru" and "bg", and 3 for "id". GetUnitText does the picking, and a
        /// new array is split on every call.
        /// </summary>
        public static string[] ValidUnitTexts(NPUnit unit)
        {
            switch (unit)
            {
                case NPUnit.gram:
                    return "g,克,г,g".Split(',');

                case NPUnit.milligram:
                    return "mg,毫克,мг,mg".Split(',');

                case NPUnit.microgram:
                    return "µg,微克,µг,µg".Split(',');

                case NPUnit.calories:
                    return "kcal,千卡,kcal,kkal".Split(',');

                case NPUnit.kJ:
                    return "kj,kj,kj,kj".Split(',');
            }
            return null;
        }

        /// <summary>
        /// Finds the cache for db, adding an empty one on first use, and computes a missing text
        /// only once. For example, milligram with "de" falls to the default branch and gives "mg".
        /// For units with no texts, the null result is stored and returned on later calls too. db
        /// must not be null, because it is used as a dictionary key.
        /// </summary>
        public static string GetUnitText(NPUnit unit, string db)
        {
            if (!units.TryGetValue(db, out var unitstexts))
            {
                units.Add(db, unitstexts = new Dictionary<NPUnit, string>());
            }
            if (!unitstexts.TryGetValue(unit, out var text))
            {
                var options = ValidUnitTexts(unit);
                if (options != null)
                {
                    switch (db)
                    {
                        case "zt":
                        case "zh":
                            text = options[1];
                            break;

                        case "ru":
                        case "bg":
                            text = options[2];
                            break;

                        case "id":
                            text = options[3];
                            break;

                        default:
                            text = options[0];
                            break;
                    }
                }
                unitstexts[unit] = text;
            }
            return text;
        }

        public string GetUnitText(string DB)
        {
            return GetUnitText(Unit, DB);
        }

        /// <summary>
        /// Text defaults to Name. With a unit text the result has the unit in brackets, so Protein
        /// with a null Text and a default-language db gives "Protein (g)"; without a unit text only
        /// the text is returned.
        /// </summary>
        public string GetFullLocalizedText(string Text, string DB)
        {
            Text = Text ?? Name;
            var unittext = GetUnitText(DB);
            if (unittext != null)
            {
                return $"{Text} ({unittext})";
            }
            return Text;
        }

        /// <summary>
        /// A two-character key is tried as a code first. Any other key, or a two-character key with
        /// no code match, goes to GetByName, which may create a new point. Key must not be null,
        /// since its Length is read.
        /// </summary>
        public static NutritionPoint GetByKey(string Key)
        {
            if (Key.Length == 2 && ByTwoLetter.ContainsKey(Key))
            {
                return ByTwoLetter[Key];
            }
            return GetByName(Key);
        }

        /// <summary>
        /// An unknown name is added to ByName with unit Unknown and no code, so later calls with
        /// that exact name return the same instance. Such points never join All or TotalSets.
        /// Matching is case-sensitive, so "protein" would create a new point rather than return
        /// Protein.
        /// </summary>
        public static NutritionPoint GetByName(string Nutrition)
        {
            if (!ByName.ContainsKey(Nutrition))
            {
                ByName.Add(Nutrition, new NutritionPoint(CAT.Othe, null, Nutrition, NPUnit.Unknown));
            }
            return ByName[Nutrition];
        }

        /// <summary>
        /// A total's name and unit together with the points that add into it.
        /// </summary>
        public class TotalSet
        {
            public string Name;
            public NPUnit Unit;
            public IEnumerable<NutritionPoint> Contributors;
        }

        static List<TotalSet> totalSets;

        /// <summary>
        /// Built on the first call and cached afterwards. For each distinct ContributesTo value in
        /// All, it gathers the points that add into that total, leaving out the total's own entry,
        /// and keeps the group only if it has more than one member. With the catalogue as built,
        /// this yields TotalKnownGram, TotalVitaminsAndMinerals, TotalFat and TotalCarbs, in that
        /// order. Protein is dropped because only Phenylalanine adds into it, and None because only
        /// NetCarbs does.
        /// </summary>
        public static List<TotalSet> TotalSets()
        {
            if (totalSets == null)
            {
                totalSets = new List<TotalSet>();
                foreach (var total in All.Select(np => np.ContributesTo).Distinct())
                {
                    string name = total.ToString();
                    // Every ContributesTo value in the catalogue is a full name present in ByName,
                    // so this lookup finds the total's own point and its unit.
                    var nu = ByName[name];
                    var totalset = new TotalSet()
                    {
                        Name = name,
                        Unit = nu.Unit,
                        Contributors = All.Where(o => o.ContributesTo == total && o.Name != name)
                    };
                    // Contributors is a deferred query over All, so Count walks All here, and
                    // every later enumeration runs the query again.
                    if (totalset.Contributors.Count() > 1)
                    {
                        totalSets.Add(totalset);
                    }
                }
            }
            return totalSets;
        }

        /// <summary>
        /// Builds the catalogue and all lookups. Add throws on a repeated code or name, and the
        /// enum check below throws for a member with no entry, so either mistake stops the type
        /// from loading.
        /// </summary>
        static NutritionPoint()
        {
            var all = new List<NutritionPoint>
        {
            new NutritionPoint(CAT.Othe, NP.N0, NP.None, NPUnit.Unknown, NP.None),
            new NutritionPoint(CAT.Ener, NP.EC, NP.Calories, NPUnit.calories, NP.Calories),
            new NutritionPoint(CAT.Ener, NP.EK, NP.KiloJoule, NPUnit.kJ, NP.KiloJoule),
            new NutritionPoint(CAT.Othe, NP.GM, NP.TotalKnownGram, NPUnit.gram, NP.TotalKnownGram),
            new NutritionPoint(CAT.Othe, NP.TM, NP.TotalVitaminsAndMinerals, NPUnit.milligram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Fats, NP.TF, NP.TotalFat, NPUnit.gram, NP.TotalKnownGram),
            new NutritionPoint(CAT.Fats, NP.FS, NP.SaturatedFat, NPUnit.gram, NP.TotalFat),
            new NutritionPoint(CAT.Fats, NP.FP, NP.PolyunsaturatedFat, NPUnit.gram, NP.TotalFat),
            new NutritionPoint(CAT.Fats, NP.FM, NP.MonounsaturatedFat, NPUnit.gram, NP.TotalFat),
            new NutritionPoint(CAT.Fats, NP.FT, NP.TransFat, NPUnit.gram, NP.TotalFat),
            new NutritionPoint(CAT.Ster, NP.CH, NP.Cholesterol, NPUnit.milligram, NP.Cholesterol),
            new NutritionPoint(CAT.Mine, NP.SO, NP.Sodium, NPUnit.milligram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Mine, NP.PO, NP.Potassium, NPUnit.milligram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Carb, NP.TC, NP.TotalCarbs, NPUnit.gram, NP.TotalKnownGram),
            new NutritionPoint(CAT.Carb, NP.CF, NP.DietaryFiber, NPUnit.gram, NP.TotalCarbs),
            new NutritionPoint(CAT.Carb, NP.CS, NP.Sugars, NPUnit.gram, NP.TotalCarbs),
            new NutritionPoint(CAT.Carb, NP.CN, NP.NetCarbs, NPUnit.gram, NP.None),
            new NutritionPoint(CAT.Prot, NP.PR, NP.Protein, NPUnit.gram, NP.TotalKnownGram),
            new NutritionPoint(CAT.Vita, NP.VA, NP.VitaminA, NPUnit.microgram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Vita, NP.VC, NP.VitaminC, NPUnit.milligram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Vita, NP.VD, NP.VitaminD, NPUnit.microgram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Vita, NP.B6, NP.VitaminB6, NPUnit.milligram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Vita, NP.BT, NP.VitaminB12, NPUnit.microgram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Mine, NP.CA, NP.Calcium, NPUnit.milligram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Mine, NP.FE, NP.Iron, NPUnit.milligram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Mine, NP.MG, NP.Magnesium, NPUnit.milligram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Othe, NP.ET, NP.Ethanol, NPUnit.gram, NP.TotalKnownGram),
            new NutritionPoint(CAT.Othe, NP.WA, NP.Water, NPUnit.gram, NP.TotalKnownGram),
            new NutritionPoint(CAT.Othe, NP.CE, NP.Caffeine, NPUnit.milligram, NP.Caffeine),
            new NutritionPoint(CAT.Vita, NP.VE, NP.VitaminE, NPUnit.milligram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Vita, NP.VK, NP.VitaminK, NPUnit.microgram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Vita, NP.B1, NP.Thiamin, NPUnit.milligram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Vita, NP.B2, NP.Riboflavin, NPUnit.milligram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Vita, NP.B3, NP.Niacin, NPUnit.milligram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Vita, NP.B9, NP.Folate, NPUnit.microgram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Vita, NP.B5, NP.PantothenicAcid, NPUnit.milligram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Mine, NP.PH, NP.Phosphorus, NPUnit.milligram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Mine, NP.ZN, NP.Zinc, NPUnit.milligram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Mine, NP.SE, NP.Selenium, NPUnit.microgram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Mine, NP.CU, NP.Copper, NPUnit.milligram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Mine, NP.MN, NP.Manganese, NPUnit.milligram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Mine, NP.CI, NP.Choline, NPUnit.milligram, NP.TotalVitaminsAndMinerals),
            new NutritionPoint(CAT.Prot, NP.X1, NP.Phenylalanine, NPUnit.gram, NP.Protein)
        };

            ByTwoLetter = new Dictionary<string, NutritionPoint>();
            ByName = new Dictionary<string, NutritionPoint>();

            foreach (var np in all)
            {
                ByTwoLetter.Add(np.TwoLetter, np);
                ByName.Add(np.Name, np);
            }

            ByNP = new Dictionary<NP, NutritionPoint>();
            var NPValues = Enum.GetValues(typeof(NP)).Cast<NP>();
            foreach (var np in NPValues)
            {
                NutritionPoint nutp = null;
                if (ByTwoLetter.ContainsKey(np.ToString()))
                {
                    nutp = ByTwoLetter[np.ToString()];
                }

                // The name lookup runs second, so a value matching both a code and a name would
                // take the name's point; no code currently equals a name.
                if (ByName.ContainsKey(np.ToString()))
                {
                    nutp = ByName[np.ToString()];
                }
                if (nutp == null)
                {
                    throw new Exception($"NutritionPoint not Defined: {np.ToString()}");
                }
                ByNP.Add(np, nutp);
            }

            // These lookups depend on the enum loop above having filled ByNP.
            None = ByNP[NP.None];
            Calories = ByNP[NP.Calories];
            KiloJoule = ByNP[NP.KiloJoule];
            TotalFat = ByNP[NP.TotalFat];
            TotalCarbs = ByNP[NP.TotalCarbs];
            Protein = ByNP[NP.Protein];
            Alcohol = ByNP[NP.Ethanol];
            SaturatedFat = ByNP[NP.SaturatedFat];
            DietaryFiber = ByNP[NP.DietaryFiber];

            CoreSet = new List<NutritionPoint>();
            CoreSet.Add(Calories);
            CoreSet.Add(TotalFat);
            CoreSet.Add(ByNP[NP.Cholesterol]);
            CoreSet.Add(ByNP[NP.Sodium]);
            CoreSet.Add(TotalCarbs);
            CoreSet.Add(Protein);

            // None is removed only after all lookups are built, so it remains in ByNP, ByName and
            // ByTwoLetter.
            All = all;
            All.Remove(None); // None is a dummy answer.

            // Add some legacy names
            ByName.Add("Carbs", ByNP[NP.TotalCarbs]);
            // These aliases exist only in ByName, so GetByName("Fiber") returns the DietaryFiber
            // point while ByNP and ByTwoLetter do not know the alias. Add would throw on a name
            // already present.
            ByName.Add("Fiber", ByNP[NP.DietaryFiber]);
            ByName.Add("Sugar", ByNP[NP.Sugars]);
            ByName.Add("SatFat", ByNP[NP.SaturatedFat]);
            ByName.Add("MonoFat", ByNP[NP.MonounsaturatedFat]);
            ByName.Add("PolyFat", ByNP[NP.PolyunsaturatedFat]);
            ByName.Add("EnergyKJ", ByNP[NP.KiloJoule]);
        }
    }
}
