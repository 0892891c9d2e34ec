/*
 * Handles the session's trace log and events, and writes usage milestones through Storage, each
 * stamped with the session, version, locale and experiment from AppStats. Call SetUIThreadID
 * before relying on IsUIThread or AssertNotOnUIThread.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Performance;

namespace FoodJournal.BL
{
    /// <summary>
    /// The session's trace log and events, and the usage milestones that are saved to the daily Stats files (which sync).
    /// </summary>
    public class SessionService : BLService, ISessionService
    {
        /// <summary>
        /// One log per service instance, which collects all traces and events until ClearLog.
        /// </summary>
        readonly SessionLog log = new SessionLog();

        public bool IsUIThread => log.IsUIThreadID;
        public DateTime SessionStartTime => log.StartTime;
        /// <summary>
        /// Always null; there is no server clock.
        /// </summary>
        public DateTime? ServerTime => null;

        public void RecordTrace(string key, string data = null, bool offUI = false) => log.Trace(key, data, offUI);

        public void RecordEvent(string key, string data = null, IDictionary<string, string> properties = null) => log.Event(key, data, properties);

        /// <summary>
        /// Each call stores a new record with a fresh Guid and the local time, so repeated
        /// milestones stay separate.
        /// </summary>
        public void RecordMilestoneEvent(string Milestone, string Argument1 = "", string Argument2 = "")
        {
            var stats = AppStats;
            Storage.AddMilestone(new MilestoneData
            {
                EventUniqueID = Guid.NewGuid(),
                ClientTime = DateTime.Now,
                SessionID = stats.SessionID,
                SessionCount = stats.SessionCount,
                Version = stats.CurrentVersion,
                Locale = stats.UICulture,
                Experiment = stats.Experiment,
                Milestone = Milestone,
                Argument1 = Argument1,
                Argument2 = Argument2
            });
            log.Trace("Milestone", Milestone);
        }

        public Task StartSession()
        {
            // The session count is the milestone's first argument.
            RecordMilestoneEvent("Session", AppStats.SessionCount.ToString());
            return Task.CompletedTask;
        }

        /// <summary>
        /// The file is named "Session-&lt;SessionID&gt;", so saving again in the same session
        /// writes the same name.
        /// </summary>
        public void SaveLog() => Storage.SaveTraceFile("Session-" + AppStats.SessionID, log.GenerateTrace());

        public void ClearLog() => log.Clear();

        public void SetUIThreadID() => log.SetUIThreadID();

        public void AssertNotOnUIThread([CallerMemberName] string Location = null)
        {
            // Only a trace is written, and execution continues.
            if (IsUIThread)
                log.Trace("AssertNotOnUIThread", Location);
        }

        public string GetLog() => log.GenerateTrace();
    }
}
