/*
 * Reports an exception to the server in a background task that the caller never waits for.
 * AppStats is read only once interfaces are registered. The message, inner message, caller
 * details, app name, version and the stored last exception go in the query string, and the stack
 * trace goes in the body. When sending the report fails, that failure's message is saved as the
 * app's last exception, so the next report carries it.
 */
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Models;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Threading.Tasks;

namespace FoodJournal.BL.Server
{
    public class ExceptionService : BLService
    {
        public void PostException(Exception ex, string extra = null, string caughtIn = null)
        {
            if (IsMockMode) return;
            // The report runs on a pool thread, so PostException returns at once and its caller
            // never sees the outcome.
            Task.Run(async () =>
            {
                var platform = IOCContainer.Resolve<IPlatform>();

                // Extreme caution to not let this code throw an exception!!!!
                AppStats appStats = null;
                // Before registration AppStats is not touched, and appStats stays null. That later
                // gives an empty instance ID, a null last exception and the PREBOOT prefix.
                if (StaticSettings.InterfacesRegistered)
                {
                    appStats = AppStats;
                }

                try
                {
                    if (StaticSettings.InterfacesRegistered)
                    {
                        Session.RecordTrace("Exception", ex.GetType().Name);
                    }
                    var appInstanceID = appStats == null ? Guid.Empty : appStats.AppInstanceID;
                    // Only the message is encoded here. The other fields are encoded inline as the
                    // URL is built.
                    string msg = WebUtility.UrlEncode(ex.Message);
                    string stack = ex.StackTrace;
                    string innerex = ex.InnerException != null ? ex.InnerException.Message : null;
                    string lastex = appStats != null ? appStats.LastException : null;
                    if (appStats == null)
                    {
                        msg = "PREBOOT:" + msg;
                    }

                    string url = $"https://api.foodsync.example/api/exception/1?AppInstanceID={appInstanceID}&Message={msg}&CaughtIn={WebUtility.UrlEncode(caughtIn)}&Extra={WebUtility.UrlEncode(extra)}&InnerException={WebUtility.UrlEncode(innerex)}&AppName={WebUtility.UrlEncode(platform.AppName)}&Version={WebUtility.UrlEncode(platform.AppVersion)}&LastException={WebUtility.UrlEncode(lastex)}";
                    // The body carries only the stack trace. Every other field travels in the
                    // query string.
                    string body = JsonConvert.SerializeObject(stack);
                    await ServerCall.MakePostRequest(url, body, false, false);
                }
                catch (Exception x2)
                {
                    // A failed send is swallowed. Its message is kept only when stats were
                    // available.
                    if (appStats != null)
                    {
                        appStats.LastException = x2.Message;
                    }
                }
            });
        }
    }
}
