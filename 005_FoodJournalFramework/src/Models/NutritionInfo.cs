/*
 * Keeps nutrient values in a dictionary keyed by NutritionPoint key strings and round-trips them
 * through one pipe-separated storage line. KiloJoule is never stored, and reads and writes for it
 * go through Calories using kCalPerKj. Read replaces all contents from a line in the format
 * ToStorageString writes. The weighted overloads scale between stored per-100 figures and an
 * actual portion weight.
 */
using FoodJournal.Framework.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FoodJournal.Framework.Models
{
    public class NutritionInfo
    {
        public const float kCalPerKj = Conversion.kCalPerKj;

        public float? GetValue(NutritionPoint point)
        {
            if (point == NutritionPoint.KiloJoule)
            {
                var val = GetValue(NutritionPoint.Calories);
                // Derived from stored Calories divided by kCalPerKj, and null when calories are
                // unset.
                if (val.HasValue) return val.Value / kCalPerKj;
                else return null;
            }
            else
            {
                if (data.TryGetValue(point.Key, out var found))
                    return found;
                else
                    return null;
            }
        }

        public float? GetValue(NutritionPoint point, float? weight)
        {
            // Lifted float arithmetic gives null if either the value or the weight is null. For
            // example, 20 stored with weight 150 gives 20 * 150 / 100 = 30.
            float? val = GetValue(point) * weight;
            return val / 100f;
        }

        public void SetValue(NutritionPoint point, float? weight, float? value)
        {
            // Inverse of the weighted GetValue: a value of 30 for weight 150 stores 30 * 100 / 150
            // = 20, and a null value removes the entry.
            SetValue(point, value * 100f / weight);
        }

        public void SetValue(NutritionPoint point, float? value)
        {
            if (point == NutritionPoint.KiloJoule)
            {
                SetValue(NutritionPoint.Calories, value * kCalPerKj);
                return;
            }

            if (value.HasValue)
            {
                // '|' separates entries and '=' separates a named key from its value in the
                // storage line, so a key containing either could not be read back.
                if (point.Key.Contains("|") || point.Key.Contains("="))
                {
                    throw new ArgumentOutOfRangeException("Nutrition name: " + point.Key);
                }

                data[point.Key] = value.Value;
            }
            else
            {
                // A null value unsets the point, so it drops out of ToStorageString and
                // AllNutritionPoints.
                if (data.ContainsKey(point.Key))
                {
                    data.Remove(point.Key);
                }
            }
        }

        private Dictionary<string, float> data = new Dictionary<string, float>();

        public void Read(string line, string[] keys = null)
        {
            // Clearing first means a point absent from the line ends up unset rather than keeping
            // an earlier value, and a null or empty line leaves the object empty.
            data.Clear();

            if (string.IsNullOrEmpty(line))
                return;

            var Words = line.Split('|');
            // Positional format: when keys are supplied and the counts match, word i is the value
            // for keys[i]. Otherwise each word must describe its own key.
            if (keys != null && Words.Length == keys.Length)
            {
                for (int Idx = 0; Idx < keys.Length; Idx++)
                {
                    data.Add(keys[Idx], Floats.ParseStorage(Words[Idx], float.NaN));
                }
            }
            else
            {
                // A word is either "KEY=value" or a two-character key followed directly by its
                // value, as in "PR12.5". Two-digit legacy keys are remapped, and a repeated key
                // makes Dictionary.Add throw.
                foreach (var Word in Words)
                {
                    if (Word.Contains("="))
                    {
                        var Parts = Word.Split('=');
                        data.Add(Parts[0], Floats.ParseStorage(Parts[1], float.NaN));
                    }
                    else
                    {
                        data.Add(LegacyKeyToKey(Word.Substring(0, 2)), Floats.ParseStorage(Word.Substring(2), float.NaN));
                    }
                }
            }
        }

        public static string LegacyKeyToKey(string key)
        {
            // Only keys starting with '0' or '1' are considered, and only the listed codes "03" to
            // "18" are remapped. Anything else, such as "02" or "19", is returned unchanged.
            if (key[0] == '0' || key[0] == '1')
            {
                // old style pad-left with 0
                if (key == "03") return "EC";
                else if (key == "04") return "PR";
                else if (key == "05") return "TF";
                else if (key == "06") return "TC";

                else if (key == "07") return "CF";
                else if (key == "08") return "CS";
                else if (key == "09") return "FS";
                else if (key == "10") return "FM";
                else if (key == "11") return "FP";
                else if (key == "12") return "CA";
                else if (key == "13") return "FE";
                else if (key == "14") return "PO";
                else if (key == "15") return "SO";
                else if (key == "16") return "CH";
                else if (key == "17") return "VC";
                else if (key == "18") return "VD";
            }

            return key;
        }

        public string ToStorageString()
        {
            var Result = new StringBuilder();
            foreach (var Item in data)
            {
                if (Result.Length > 0)
                    Result.Append('|');
                // Two-character keys are written without '=' because Read splits such words after
                // the first two characters, while longer keys need '=' to mark where the key ends.
                // Entries follow dictionary enumeration order.
                if (Item.Key.Length == 2)
                {
                    Result.Append(Item.Key);
                    Result.Append(Floats.ToStorageString(Item.Value));
                }
                else
                {
                    Result.Append(Item.Key);
                    Result.Append('=');
                    Result.Append(Floats.ToStorageString(Item.Value));
                }
            }
            return Result.ToString();
        }

        /// <summary>
        /// Maps each stored key back through NutritionPoint.GetByKey; KiloJoule never appears since
        /// it is not stored.
        /// </summary>
        public IEnumerable<NutritionPoint> AllNutritionPoints => data.Keys.Select(key => NutritionPoint.GetByKey(key));

        public float? Calories => GetValue(NutritionPoint.Calories);
        public float? KiloJoule => GetValue(NutritionPoint.KiloJoule);
        public float? TotalFat => GetValue(NutritionPoint.TotalFat);
        public float? TotalCarbs => GetValue(NutritionPoint.TotalCarbs);
        public float? Protein => GetValue(NutritionPoint.Protein);

        public float? EstimateCalories()
        {
            // http://en.wikipedia.org/wiki/Food_energy#Calculations

            var Result = 0f; // In kCal
            // Each missing macronutrient counts as 0. For example, 10 fat, 20 carbs and 5 protein
            // give 88 + 77.4 + 20 = 185.4 kcal.
            Result += (TotalFat ?? 0f) * 8.8f;
            Result += (TotalCarbs ?? 0f) * 3.87f;
            Result += (Protein ?? 0f) * 4f;
            Result += (GetValue(NutritionPoint.Alcohol) ?? 0) * 6.5f;

            // Returning null instead of 0 lets callers tell "nothing to estimate from" apart from
            // a real zero.
            if (Result == 0)
                return null;
            return Result;
        }
    }
}
