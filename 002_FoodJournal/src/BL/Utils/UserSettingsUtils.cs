/*
 * Holds fixed lists and helpers for user settings: meal periods in their day order, default
 * nutrition columns per unit system, a default 20:00 reminder and weekly email report defaults.
 * UpdateEnergyGoals rewrites energy goals after settings.EnergyUnit changes. GetCurrentPeriod
 * picks the enabled period a clock time belongs to. AllPeriods and AllStoredNutrition are cached
 * on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;

namespace FoodJournal.BL.Utils
{
    /// <summary>
    /// This is a place for some static constants and helpers around the user settings
    /// </summary>
    public static class UserSettingsUtils
    {
        private static List<Period> allPeriods;
        /// <summary>
        /// Built once, and the same instance is returned afterwards. Changing it changes the order
        /// that SortPeriods and every other caller sees.
        /// </summary>
        public static List<Period> AllPeriods => allPeriods ?? (allPeriods = new List<Period> { Period.Breakfast, Period.SnackMorning, Period.Lunch, Period.SnackEarlyAfternoon, Period.SnackAfternoon, Period.Dinner, Period.SnackEvening, Period.SnackMidnight, Period.Snack });
        /// <summary>
        /// Like the nutrition and reminder defaults, this builds a new list on each read, so
        /// callers may edit the result without touching the defaults.
        /// </summary>
        public static List<Period> DefaultPeriods => new List<Period> { Period.Breakfast, Period.Lunch, Period.Dinner, Period.Snack };

        public static List<NutritionPoint> DefaultNutritionItemsMetric => new List<NutritionPoint> { NutritionPoint.KiloJoule, NutritionPoint.TotalFat, NutritionPoint.SaturatedFat, NutritionPoint.TotalCarbs, NutritionPoint.Protein, NutritionPoint.DietaryFiber };

        public static List<NutritionPoint> DefaultNutritionItemsStandard => new List<NutritionPoint> { NutritionPoint.Calories, NutritionPoint.TotalFat, NutritionPoint.SaturatedFat, NutritionPoint.TotalCarbs, NutritionPoint.Protein, NutritionPoint.DietaryFiber };


        /// <summary>
        /// Switches every energy goal between calories and kilojoules to match the unit already
        /// written to settings.EnergyUnit, and the selected daily total with it. Goals in other
        /// nutrients are left untouched.
        /// </summary>
        public static void UpdateEnergyGoals(this UserSettings settings)
        {
            // Goals are changed in place on the settings' own list. A goal already in the target
            // unit is skipped, so a second call changes nothing more.
            var goals = settings.DailyGoals;
            bool toKiloJoules = settings.EnergyUnit == EnergyUnit.Kj;

            // update energy goals units
            for (int i = 0; i < goals.Count; i++)
            {
                if (toKiloJoules)
                {// Convert Calories to KiloJoules
                    if (goals[i].NutritionPoint == NutritionPoint.Calories)
                    {
                        goals[i].NutritionPoint = NutritionPoint.KiloJoule;
                        // This divides by Conversion.kCalPerKj and the branch below multiplies by
                        // the same value, so the two directions undo each other apart from
                        // rounding.
                        goals[i].Goal = goals[i].Goal / Conversion.kCalPerKj;
                    }
                }
                else
                {// Convert KiloJoules to Calories
                    if (goals[i].NutritionPoint == NutritionPoint.KiloJoule)
                    {
                        goals[i].NutritionPoint = NutritionPoint.Calories;
                        goals[i].Goal = goals[i].Goal * Conversion.kCalPerKj;
                    }
                }
            }

            if (toKiloJoules && (settings.SelectedNutritionPoint == NutritionPoint.Calories))
                settings.SelectedNutritionPoint = NutritionPoint.KiloJoule;

            if (!toKiloJoules && (settings.SelectedNutritionPoint == NutritionPoint.KiloJoule))
                settings.SelectedNutritionPoint = NutritionPoint.Calories;
        }

        public static List<ReminderData> DefaultReminders => new List<ReminderData> { new ReminderData { Time = new TimeSpan(20, 0, 0), Checked = true } };

        /// <summary>
        /// Returns all displayable nutritionPoints for the chosen energy unit, in display order.
        /// </summary>
        public static List<NutritionPoint> AvailableNutritionOptions(bool IsKJ)
        {
            // Drops the energy point of the other unit and every point whose DisplayOrder is 99,
            // then sorts by DisplayOrder. With IsKJ true, Calories is removed and KiloJoule kept.
            return IsKJ ?
                NutritionPoint.All.Where(i => i != NutritionPoint.Calories && i.DisplayOrder != 99).OrderBy(n => n.DisplayOrder).ToList() :
                NutritionPoint.All.Where(i => i != NutritionPoint.KiloJoule && i.DisplayOrder != 99).OrderBy(n => n.DisplayOrder).ToList();
        }

        /// <summary>
        /// KiloJoule always yields false, whatever CoreSet holds. Every other point yields true
        /// exactly when CoreSet lacks it.
        /// </summary>
        public static bool IsLockingNutrition(NutritionPoint NutritionPoint)
        {
            return !NutritionPoint.CoreSet.Contains(NutritionPoint) && NutritionPoint != NutritionPoint.KiloJoule;
        }

        static List<NutritionPoint> allStoredNutrition;
        public static List<NutritionPoint> AllStoredNutrition => allStoredNutrition ?? (allStoredNutrition = NutritionPoint.All.Where(i => i != NutritionPoint.KiloJoule).ToList());

        /// <summary>
        /// Filters AllPeriods by membership in the input, so the result follows AllPeriods order,
        /// holds each period once and drops periods AllPeriods lacks, such as None. For example,
        /// [Lunch, Lunch, Breakfast] becomes [Breakfast, Lunch]. When HasAny is false the result is
        /// empty.
        /// </summary>
        public static List<Period> SortPeriods(this List<Period> list)
        {
            var output = new List<Period>();
            if (list.HasAny())
            {
                output.AddRange(AllPeriods.Where(list.Contains));
            }

            return output;
        }

        /// <summary>
        /// Walks hour bands from early morning to late evening and returns the first enabled period
        /// whose band covers time.Hour. Minutes are ignored. With Breakfast, Lunch, Dinner and
        /// Snack, 16:30 passes Breakfast (before 11) and Lunch (before 14), then gets Snack because
        /// SnackAfternoon is off and the hour is before 17.
        /// </summary>
        public static Period GetCurrentPeriod(this List<Period> periodList, DateTime time)
        {
            // Before 06:00, SnackMidnight wins when it is enabled.
            if (periodList.Contains(Period.SnackMidnight))
            {
                if (time.Hour < 6)
                {
                    return Period.SnackMidnight;
                }
            }
            // Otherwise Snack, when it is enabled.
            if (time.Hour < 6 && periodList.Contains(Period.Snack))
            {
                return Period.Snack;
            }
            // With SnackMorning enabled, Breakfast runs until 10:00 and SnackMorning until 12:00; without it,
            // Breakfast runs until 11:00.
            if (periodList.Contains(Period.SnackMorning))
            {
                // Without Breakfast enabled, SnackMorning takes every hour before 12:00 not
                // claimed above, so 08:00 gives SnackMorning.
                if (time.Hour < 10 && periodList.Contains(Period.Breakfast))
                {
                    return Period.Breakfast;
                }
                if (time.Hour < 12)
                {
                    return Period.SnackMorning;
                }
            }
            else if (time.Hour < 11 && periodList.Contains(Period.Breakfast))
            {
                // With neither SnackMidnight nor Snack enabled, hours before 06:00 land here too.
                // A list of only Breakfast and Lunch gives Breakfast at 03:00.
                return Period.Breakfast;
            }
            // With SnackEarlyAfternoon enabled, Lunch runs until 13:00 and SnackEarlyAfternoon until 15:00; without it, Lunch runs
            // until 14:00.
            if (periodList.Contains(Period.SnackEarlyAfternoon))
            {
                if (time.Hour < 13 && periodList.Contains(Period.Lunch))
                {
                    return Period.Lunch;
                }
                if (time.Hour < 15)
                {
                    return Period.SnackEarlyAfternoon;
                }
            }
            else if (time.Hour < 14 && periodList.Contains(Period.Lunch))
            {
                return Period.Lunch;
            }
            // SnackAfternoon, or Snack when SnackAfternoon is off, covers the time until 17:00.
            if (periodList.Contains(Period.SnackAfternoon))
            {
                if (time.Hour < 17)
                {
                    return Period.SnackAfternoon;
                }
            }
            else if (time.Hour < 17 && periodList.Contains(Period.Snack))
            {
                return Period.Snack;
            }
            // With SnackEvening enabled, Dinner runs until 20:00 and SnackEvening until 22:00; without
            // SnackEvening, Dinner runs until 21:00.
            if (periodList.Contains(Period.SnackEvening))
            {
                if (time.Hour < 20 && periodList.Contains(Period.Dinner))
                {
                    return Period.Dinner;
                }
                if (time.Hour < 22)
                {
                    return Period.SnackEvening;
                }
            }
            else if (time.Hour < 21 && periodList.Contains(Period.Dinner))
            {
                return Period.Dinner;
            }
            // Late hours, or hours not claimed by any enabled period, fall to SnackMidnight, then
            // Snack, then None.
            if (periodList.Contains(Period.SnackMidnight))
            {
                return Period.SnackMidnight;
            }
            if (periodList.Contains(Period.Snack))
            {
                return Period.Snack;
            }
            // None comes back only when no enabled period covers the hour and neither catch-all
            // snack is listed, which includes an empty list.
            return Period.None;
        }

        /// <summary>
        /// Stamps when reports were enabled and fills defaults only for unset fields. The email
        /// flags are turned on only when FromOffer is true.
        /// </summary>
        public static void EnableDefaultReports(UserSettings userSettings, AppStats appStats, bool FromOffer)
        {
            var now = DateTime.Now;
            userSettings.WeeklyReportEnabledDateTime = now.ToStorageStringFullExtended();
            userSettings.WeeklyReportEnabledDateTimeUTC = now.ToUniversalTime().ToStorageStringFullExtended();
            // Any time with an hour of zero, midnight included, counts as unset. It gets 22:00 on
            // the weekday three days after today: on a Friday (5), (5 + 3) % 7 = 1 gives Monday.
            if (userSettings.WeeklyReportTimeOfDay.Hours == 0)
            {
                userSettings.WeeklyReportTimeOfDay = new TimeSpan(22, 0, 0);
                userSettings.WeeklyReportDayOfWeek = (DayOfWeek)(((int)DateTime.Now.DayOfWeek + 3) % 7);
                userSettings.WeeklyReportIncludeEntries = appStats.IsPremium;
            }
            if (FromOffer)
            {
                userSettings.WeeklyReportsEnabled = true;
                userSettings.OccasionalUpdatesEnabled = true;
            }
            if (string.IsNullOrEmpty(userSettings.AdditionalToEmails))
            {
                // Recipient defaults apply only while AdditionalToEmails is empty.
                // IncludeSomeoneElse becomes true only outside an offer and with replies enabled.
                userSettings.WeeklyReportIncludeSomeoneElse = !FromOffer && userSettings.IsRepliesEnabled;
                userSettings.AdditionalToEmails = "";
                // The list collects EmailAddress and FromEmail, each only when it differs from the
                // logged-in address, separated by commas. Logged in as A with EmailAddress B and
                // FromEmail C, it becomes "B, C"; if only FromEmail differs, it becomes "C".
                if (userSettings.EmailAddress != appStats.LoggedInEmail)
                {
                    userSettings.AdditionalToEmails = userSettings.EmailAddress;
                }
                if (userSettings.FromEmail != appStats.LoggedInEmail)
                {
                    if (!string.IsNullOrEmpty(userSettings.AdditionalToEmails))
                    {
                        userSettings.AdditionalToEmails += ", ";
                    }
                    userSettings.AdditionalToEmails += userSettings.FromEmail;
                }
            }
        }
    }
}
