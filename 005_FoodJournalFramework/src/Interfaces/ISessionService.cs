/*
 * Session-wide services: recording traces, events and milestone events; saving, clearing and
 * reading the log; starting the session; and tracking UI-thread identity. ServerTime is nullable,
 * and SessionStartTime is not.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace FoodJournal.Framework.Interfaces
{
	public interface ISessionService
	{
		bool IsUIThread { get; }
		DateTime SessionStartTime { get; }
		DateTime? ServerTime { get; }

		void RecordTrace(string key, string data = null, bool offUI = false);

		void RecordEvent(string key, string data = null, IDictionary<string, string> properties = null);

		void RecordMilestoneEvent(string Milestone, string Argument1 = "", string Argument2 = "");

		Task StartSession();

		void SaveLog();

		void ClearLog();

		void SetUIThreadID();

		/// <summary>
		/// When Location is omitted, CallerMemberName fills it with the name of the calling member.
		/// </summary>
		void AssertNotOnUIThread([CallerMemberName] string Location = null);

		string GetLog();
    }
}
