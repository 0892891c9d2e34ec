using System;
using System.Collections.Generic;
using System.Linq;

namespace FoodJournal.Framework.Utils
{
    public static class EnumUtils
    {
        public static T ParseEnum<T>(this string value) where T : struct
        {
            T result;
            #if ANDROID && !REALTPL
                result = (T)Enum.Parse(typeof(T), value, true);            
            #elif NET
                Enum.TryParse(value, true, out result);
            #else
                Enum.TryParse(value, out result);
            #endif
            return result;
        }

        public static List<T> GetAllEnumValuesExceptFirst<T>() where T : struct
        {
            List<T> result = Enum.GetValues(typeof(T)).Cast<T>().ToList();
            result.RemoveAt(0);
            return result;
        }

        public static List<T> GetAllEnumValuesExcept<T>(params T[] excludeList) where T : struct
        {
            var result = Enum.GetValues(typeof (T)).Cast<T>().ToList();
            foreach (var item in excludeList)
            {
                result.Remove(item);
            }
            return result;
        }
    }
}
