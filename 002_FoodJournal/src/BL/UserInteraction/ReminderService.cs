/*
 * Schedules local reminder notifications from the user's reminder settings and replaces whatever
 * was scheduled before. Every notification uses the shared static ReminderTitle and
 * ReminderContent, so assign them before UpdateReminders runs.
 */
using System;
using FoodJournal.Framework;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Logging;

namespace FoodJournal.BL.UserInteraction
{
    /// <summary>
    /// This class is used to set up/update our notifications
    /// </summary>
    public class ReminderService : BLService
    {
        public static string ReminderTitle;
        public static string ReminderContent;
        
        /// <summary>
        /// Show all reminders at the selected time(s)
        /// </summary>
        public static bool UpdateReminders()
        {
            if (IsMockMode)
            {
                return true;
            }

            try
            {
                var settings = BLService.UserSettings;
                // Users who were never asked and chose Disabled or Custom are left alone, so the
                // platform request below is skipped.
                if (!settings.IsRemindersRequested)
                {
                    // We don't need to ask in this case; we've already asked and we haven't enabled them
                    if (settings.ReminderFrequency == Framework.Enums.ReminderFrequency.Disabled || settings.ReminderFrequency == Framework.Enums.ReminderFrequency.Custom)
                    {
                        return true;
                    }
                }

                var ns = IOCContainer.Resolve<INotificationService>();
                ns.RequestPlatformNotifications();

                // Everything is cancelled first, so unchecked reminders disappear. Ids restart at
                // 0 and count only checked reminders.
                ns.CancelAll();
                var n = 0;
                foreach (var rd in settings.Reminders)
                {
                    if (rd.Checked)
                    {
                        var next = DateTime.Now.Date.Add(rd.Time);
                        // A time less than two hours ahead moves to tomorrow. At 19:00, a 20:00
                        // reminder is set for 20:00 the next day.
                        if (next < DateTime.Now.AddHours(2))
                        {
                            next = next.AddDays(1);
                        }
                        ns.AddReminder(next, n++, ReminderTitle, ReminderContent);
                        settings.IsRemindersRequested = true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warning(e, "UpdateReminders");
            }
            return true;
        }
    }
}
