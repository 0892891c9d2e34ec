/*
 * Receives the framework Logger's output once Assign installs a new instance as Logger.Sink.
 * Traces only go to the session's trace record. Errors and warnings are handled the same way: they
 * are traced in the session when interfaces are registered, posted through ExceptionService, and
 * sent to App Center Crashes. The session service and ExceptionService are created lazily on first
 * use.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;

using FoodJournal.BL.Server;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Models;

namespace FoodJournal.Services
{
	public class LogSink : ILogSink
	{
		private ISessionService session;
		ISessionService Session
		{
			// Resolved on first use, not in the constructor, so Assign can run before the
			// container is filled.
			get { return session ?? (session = IOCContainer.Resolve<ISessionService>()); }
		}

		public static void Assign()
		{
			Logger.Sink = new LogSink();
		}

		ExceptionService service;
		ExceptionService Service
		{
			get { return service ?? (service = new ExceptionService()); }
		}

		public void Trace(string Message, Dictionary<string, string> details)
		{
			Session.RecordTrace("LogSink.Trace", Message);
		}

		public void Error(Exception ex, string caughtIn)
		{
			// This check keeps the Session lookup from running before registration; the exception
			// is still posted and tracked either way.
			if (StaticSettings.InterfacesRegistered)
				Session.RecordTrace("LogSink.Error", string.Format("{0} {1}", caughtIn, ex.Message));

			Service.PostException(ex, null, caughtIn);
			Crashes.TrackError(ex);
		}

		public void Warning(Exception ex, string caughtIn)
		{
			if (StaticSettings.InterfacesRegistered)
				Session.RecordTrace("LogSink.Warning", string.Format("{0} {1}", caughtIn, ex.Message));

			Service.PostException(ex, null, caughtIn);
			Crashes.TrackError(ex);
		}

		public void Error(Exception ex, Dictionary<string, string> details, string caughtIn)
		{
			// The pairs are flattened as "key=value; ", so {a:1, b:2} gives "a=1; b=2; ". It stays
			// null when details is null or empty.
			string detailsInOneString = null;
			if (details != null)
			{
				foreach (KeyValuePair<string, string> pair in details)
				{
					detailsInOneString += string.Format("{0}={1}; ", pair.Key, pair.Value);
				}
			}

			if (StaticSettings.InterfacesRegistered)
				Session.RecordTrace("LogSink.Error", string.Format("{0} {1}:{2}", caughtIn, ex.Message, detailsInOneString));

			Service.PostException(ex, detailsInOneString, caughtIn);
			// Crashes gets the original dictionary, while ExceptionService and the trace get the
			// flattened string.
			Crashes.TrackError(ex, details);
		}

		public void Warning(Exception ex, Dictionary<string, string> details, string caughtIn)
		{
			string detailsInOneString = null;
			if (details != null)
			{
				foreach (KeyValuePair<string, string> pair in details)
				{
					detailsInOneString += string.Format("{0}={1}; ", pair.Key, pair.Value);
				}
			}

			if (StaticSettings.InterfacesRegistered)
				Session.RecordTrace("LogSink.Warning", string.Format("{0} {1}:{2}", caughtIn, ex.Message, detailsInOneString));

			Service.PostException(ex, detailsInOneString, caughtIn);
			Crashes.TrackError(ex, details);
		}
	}
}
