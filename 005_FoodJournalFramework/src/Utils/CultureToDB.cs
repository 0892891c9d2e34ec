/*
 * Maps a culture name to a database code. Fixed special cases are checked first, then the first
 * Databases entry that is a prefix of the culture, and then the default.
 */
using System;
using System.Linq;
using FoodJournal.Framework.Logging;

namespace FoodJournal.Framework.Utils
{
    /// <summary>
    /// Mappings from Languages to Databases (Databases are austere to save space / code)
    /// </summary>
    public static class CultureToDB
    {
        /// <summary>
        /// Order matters because the first prefix match wins.
        /// </summary>
        public static string[] Databases = { "af", "ar", "bn", "bs", "bg", "ca", "zh", "zt", "hr", "cs", "da", "nl", "en", "et", "fi", "fr", "de", "el", "he", "hi", "hu", "id", "it", "ja", "th", "ko", "lv", "lt", "ms", "no", "fa", "pl", "pt", "ro", "ru", "sn", "sk", "sl", "es", "sv", "ta", "tr", "uk", "vi", "cy", "us" };
        /// <summary>
        /// A null or empty culture returns defaultDB.
        /// </summary>
        public static string Map(string Culture, string defaultDB = "en")
        {
            if (string.IsNullOrEmpty(Culture))
                return defaultDB;

            // These exact matches must come before the prefix loop, which would otherwise map
            // "en-US" to "en" and "zh-TW" to "zh".
            if (Culture == "en-US") return "us";
            if (Culture == "zh-TW") return "zt";
            if (Culture == "zh-HK") return "zt";
            if (Culture == "zh-MO") return "zt";
            if (Culture == "zh-CN") return "zh";
            if (Culture == "zh-SG") return "zh";
            if (Culture.StartsWith("nb")) return "no"; //Norwegian Master Phrases
            if (Culture.StartsWith("iw")) return "he";
            if (Culture.StartsWith("mww")) return "mw";
            if (Culture.StartsWith("sr")) return "sn"; // sn - formerly Serbo-Croatian but split into Serbian/Croatian
            // For example, "fr-CA" gives "fr" and "pt-BR" gives "pt"; a culture with no listed
            // prefix falls through to defaultDB.
            foreach (var db in Databases)
                if (Culture.StartsWith(db)) return db;

            return defaultDB;
        }
    }
}
