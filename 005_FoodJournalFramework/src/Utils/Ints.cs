using System.Globalization;

namespace FoodJournal.Framework.Utils
{
    public static class Ints
    {
        /// <summary>
        /// I.e. Language independent storage numbers.  (No Comma/Parens)
        /// </summary>
        public static int ParseStorage(string value)
        {
            // NumberStyles.None accepts digits only. "-5", " 5" and "1,000" all throw
            // FormatException.
            return int.Parse(value, NumberStyles.None);
        }
    }
}
