/*
 * Wraps a watchdog-reported ANR in a Java error whose message, source, stack trace and data carry
 * the last navigation, the session log, and device and app statistics. The stack trace and data
 * are built each time they are read. Both give less detail when the service interfaces are not yet
 * registered in the IOC container.
 */
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Models;
using System.Collections;
using System.Collections.Generic;
using Xamarin.ANRWatchDog;

namespace FoodJournal.Droid
{
    /// <summary>
    /// Extended Android Not-Responding error that generates details important to diagnosing real problems in threads.
    /// </summary>
    public class ExtendedANRError : Java.Lang.Error
    {
        public ExtendedANRError(ANRError ANRError) : base($"ANR: {StaticSettings.LastNavigation}", ANRError)
        {
            // Replaces the captured Java stack with two fixed frames. The watchdog's ANR error
            // stays reachable as the cause passed to the base constructor.
            var stack = new[] { new Java.Lang.StackTraceElement("food", "methoda", "source", 123),
                                new Java.Lang.StackTraceElement("food", "methodb", "source", 12) };
            SetStackTrace(stack);
        }

        public override string Message { get => $"ANR: {StaticSettings.LastNavigation}"; }
        public override string StackTrace
        {
            get
            {
                if (!StaticSettings.InterfacesRegistered)
                {
                    return $"ANR before interfaces registered\n{base.StackTrace}";
                }
                return $"{IOCContainer.Resolve<ISessionService>().GetLog()}\n{base.StackTrace}";

            }
        }
        public override string Source { get => $"ANR{StaticSettings.LastNavigation}"; set => base.Source = value; }
        /// <summary>
        /// Each read of Data runs GetDetails, which raises and saves the stored ANR count, so
        /// reading Data twice counts the same ANR twice.
        /// </summary>
        public override IDictionary Data => GetDetails();

        public Dictionary<string, string> GetDetails()
        {
            var dictionary = new Dictionary<string, string>();
            dictionary.Add("LastNavigation", StaticSettings.LastNavigation);
            dictionary.Add("LastView", StaticSettings.LastView);
            // Converts bytes by dividing by 1000, so 2,500,000 bytes reports as 2500.
            dictionary.Add("Memory KB", (System.GC.GetTotalMemory(false) / 1000).ToString());
            var processors = Java.Lang.Runtime.GetRuntime().AvailableProcessors();
            dictionary.Add("Processors", processors.ToString());
            if (StaticSettings.InterfacesRegistered)
            {
                var localStorage = IOCContainer.Resolve<ILocalStorage>();
                var appStats = localStorage.AppStats;
                // The count is raised and saved before the values are added, so the reported
                // AnrCount includes this ANR.
                appStats.AnrCount++;
                localStorage.SaveAppStats();

                dictionary.Add("AppStatsId", appStats.AppInstanceID.ToString());
                dictionary.Add("InstallDate", appStats.InstallDate.ToLongDateString());
                dictionary.Add("SessionCount", appStats.SessionCount.ToString());
                dictionary.Add("IsPremium", appStats.IsPremium.ToString());
                dictionary.Add("AnrCount", appStats.AnrCount.ToString());
                dictionary.Add("CrashCount", appStats.CrashCount.ToString());
                dictionary.Add("IsLoggedIn", (!string.IsNullOrEmpty(appStats.LoggedInEmail)).ToString());
            }
            return dictionary;
        }
    }
}
