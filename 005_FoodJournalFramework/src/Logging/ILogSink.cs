/*
 * Declares a log sink with three calls: a trace message, plus errors and warnings that carry an
 * exception, string details and a caught-in label.
 */
using System;
using System.Collections.Generic;

namespace FoodJournal.Framework.Logging
{
    public interface ILogSink
    {
        void Trace(string Message, Dictionary<string, string> details);
        void Error(Exception ex, Dictionary<string, string> details, string CaughtIn);
        void Warning(Exception ex, Dictionary<string, string> details, string CaughtIn);
    }
}
