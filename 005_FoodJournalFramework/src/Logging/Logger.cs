using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

using FoodJournal.Framework.Enums;

namespace FoodJournal.Framework.Logging
{
	/// <summary>
	/// Every call forwards to Sink, so Sink must be assigned before the first log call or it throws
	/// NullReferenceException.
	/// </summary>
	public static class Logger
	{
		/// <summary>
		/// Single process-wide destination for all log output.
		/// </summary>
		public static ILogSink Sink;

		public static void Trace(string message)
		{ Sink.Trace(message, null); }

		/// <summary>
		/// Convenience overload that wraps one key and value in a new dictionary.
		/// </summary>
		public static void Trace(string message, string key, string value)
		{ Sink.Trace(message, new Dictionary<string, string> { { key, value } }); }
		
		public static void Trace(string message, Dictionary<string, string> details)
		{ Sink.Trace(message, details); }

		/// <summary>
		/// Tell Analytics and the log that we died due to this exception
		/// </summary>
		public static void Error(Exception ex, [CallerMemberName] string caughtIn = null)
		{ Sink.Error(ex, null, caughtIn); }

		/// <summary>
		/// caughtIn is filled by the compiler with the calling member's name unless passed
		/// explicitly.
		/// </summary>
		public static void Error(Exception ex, string key, string value, [CallerMemberName] string caughtIn = null)
		{ Sink.Error(ex, new Dictionary<string, string> { { key, value } }, caughtIn); }
		
		public static void Error(Exception ex, Dictionary<string, string> details, [CallerMemberName] string caughtIn = null)
		{ Sink.Error(ex, details, caughtIn); }

		/// <summary>
		/// Tell Analytics abnd the log that we recovered gracfully from this exception
		/// </summary>
		public static void Warning(Exception ex, [CallerMemberName] string caughtIn = null)
		{ Sink.Warning(ex, null, caughtIn); }

		public static void Warning(Exception ex, string key, string value, [CallerMemberName] string caughtIn = null)
		{ Sink.Warning(ex, new Dictionary<string, string> { { key, value } }, caughtIn); }
		
		public static void Warning(Exception ex, Dictionary<string, string> details, [CallerMemberName] string caughtIn = null)
		{ Sink.Warning(ex, details, caughtIn); }
		
		/// <summary>
		/// Tell Analytics abnd the log that we recovered gracfully from this exception
		/// </summary>
		public static void Warning(string msg, [CallerMemberName] string caughtIn = null)
		{ Sink.Warning(new Exception(msg), null, caughtIn); }

		/// <summary>
		/// Shared list that is not synchronized; it is meant to be filled before logging starts.
		/// </summary>
		public static List<IExceptionParser> Parsers = new List<IExceptionParser>();
	}
}
