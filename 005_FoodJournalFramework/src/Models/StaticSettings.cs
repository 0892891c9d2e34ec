/*
 * Holds process-wide mutable static settings shared by all callers without locking. These include
 * a set of locked id characters and the last navigation and view names, both of which start as
 * "boot".
 */
using System.Collections.Generic;

namespace FoodJournal.Framework.Models
{
    public static class StaticSettings
    {
        public static int LockedTop;
        public static int LockSeed;
        public static int UnlockedCommonPerMeal;
        public static bool LockVideoMode;
        public static void SetLockedIDs(int value)
        {
            // Adds the first character of each number below value, so value 3 gives '0', '1', '2',
            // and values above 10 add no new characters.
            LockedIDs.Clear();
            for (int i = 0; i < value; i++)
                LockedIDs.Add(i.ToString()[0]);
        }
        public static bool InterfacesRegistered = false;
        public static HashSet<char> LockedIDs = new HashSet<char>();
        public static string LastNavigation = "boot";
        public static string LastView = "boot";
    }
}
