/*
 * Emails a journal report for a date range by building an EmailReportData from settings, app stats
 * and each day's stored XML, posting it as JSON to the report endpoint, and reading the reply. The
 * result is null on success; any other outcome returns a string, either "Failed" after recording a
 * milestone event, or the exception message when something throws.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FoodJournal.BL.Utils;
using Newtonsoft.Json;
using FoodJournal.BL.Server;
using System.Collections.Generic;

namespace FoodJournal.Services
{
    public class JournalEmailService
    {
        protected static ISessionService Session => IOCContainer.Resolve<ISessionService>();
        protected static ILocalStorage Storage => IOCContainer.Resolve<ILocalStorage>();

        protected static UserSettings UserSettings => Storage.UserSettings;
        protected static AppStats AppStats => Storage.AppStats;

        public static async Task<string> Send(DateTime date1, DateTime date2)
        {
            try
            {
                bool canLock = !AppStats.IsPremium;
                var url = ServerCall.ServerUrl(string.Format("{0}/emailreport", "https://api.journalhost.example/api"));
                var data = new EmailReportData();
                var platform = IOCContainer.Resolve<IPlatform>();
                var culture = IOCContainer.Resolve<ILocalize>().GetCurrentCultureInfo().Name;

                data.SessionID = AppStats.SessionID;
                data.AppInstanceID = AppStats.AppInstanceID;
                data.EventUniqueID = Guid.NewGuid();
                data.ClientTime = DateTime.Now;

                data.UserID = UserSettings.UserID;
                data.Platform = platform.PlatformName;
                data.AppName = platform.AppName;
                data.Version = platform.AppVersion;
                data.FirstDate = date1.ToStorageStringDate();
                data.LastDate = date2.ToStorageStringDate();
                data.ToEmail = UserSettings.EmailAddress;
                // Reply-to fields stay unset unless replies are enabled.
                if (UserSettings.IsRepliesEnabled)
                {
                    data.ReplyToName = UserSettings.FromName;
                    data.ReplyToEmail = UserSettings.FromEmail;
                }
                data.UICulture = AppStats.UICulture;
                data.SelectedProperties = new List<EmailReportData.SelectedProperty>();
                // Non-premium users get goals for locking nutrition points left out of the report;
                // for premium users canLock is false and every daily goal passes the filter.
                foreach (var goal in UserSettings.DailyGoals.Where(p => !canLock || !UserSettingsUtils.IsLockingNutrition(p.NutritionPoint)))
                {
                    data.SelectedProperties.Add(new EmailReportData.SelectedProperty
                    {
                        Property = goal.Property,
                        Target = goal.Goal
                    });
                }
                data.SelectedMeals = UserSettings.SelectedMeals;

                data.DateXML = new List<string>();
                // Inclusive of both ends and compared as full DateTime values: 1 to 3 March at
                // equal times gives three entries, but if date2's time of day is earlier than
                // date1's the last day is skipped, and date2 before date1 gives an empty list.
                for (var date = date1; date <= date2; date = date.AddDays(1))
                {
                    data.DateXML.Add(Storage.GetDateXML(date));
                }

                var json = JsonConvert.SerializeObject(data);
                using (var client = new HttpClient())
                {
                    var response = await client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
                    var errormessage = "Failed";
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        // Accepts SUCCESS both as raw text and as a JSON-quoted string; any other
                        // body on a success status becomes the recorded error message, while a
                        // failure status keeps "Failed".
                        if (content == "SUCCESS" || content == "\"SUCCESS\"")
                            return null;
                        errormessage = content;
                    }
                    var status = await ServerCall.GetConnectionStatusReport();
                    Session.RecordMilestoneEvent("SendMailFailed", null, $"{errormessage} ({status})");
                    // The caller gets "Failed" whatever message was recorded.
                    return "Failed";
                }
            }
            catch (Exception e)
            {
                Logger.Warning(e, "Send");
                return e.Message;
            }
        }
    }
}
