using System;
using System.Globalization;

namespace FoodJournal.Framework.Utils
{
    /// <summary>
    /// Float counterpart of Ints: language independent storage numbers, and rounded numbers for the UI.
    /// </summary>
    public static class Floats
    {
        public static float ParseStorage(this string value, float defaultValue)
        {
            return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
        }

        public static float? ParseStorageOptional(this string value)
        {
            return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : (float?)null;
        }

        public static string ToStorageString(this float value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        public static string ToStorageString(this float? value)
        {
            return value?.ToStorageString();
        }

        /// <summary>
        /// Whole numbers from 10 up, one decimal below 10, e.g. 123.4 gives "123" and 2.34 gives "2.3".
        /// </summary>
        public static string ToUIString(this float value)
        {
            return value.ToString(Math.Abs(value) >= 10 ? "#,0" : "0.#", CultureInfo.CurrentCulture);
        }

        public static string ToUIString(this float? value)
        {
            return value.HasValue ? value.Value.ToUIString() : "";
        }
    }
}
