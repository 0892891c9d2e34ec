/*
 * Wraps one static SessionLog that records startup events. Start must run first, and FirstBootLog
 * ends recording once: it returns the trace and drops the log. After that, the record calls are
 * ignored and FirstBootLog returns null. ElapsedTime and SetUIThreadID need a live log, meaning
 * after Start and before FirstBootLog.
 */
namespace FoodJournal.Framework.Performance
{
    public class BootPerformanceLog
    {   /// <summary>
        /// Boot sessionLog. (Available till page is activated) Write All Events to the Tracelog
        /// </summary>
        private static bool done;

        private static SessionLog log;

        public static long ElapsedTime
        {
            get { return log.ElapsedTime; }
        }

        public static void Start()
        {
            log = new SessionLog();
        }

        public static void SetUIThreadID()
        {
            log.SetUIThreadID();
        }

        public static void RecordClass(object theobject)
        {
            if (done) return;
            var c = theobject.GetType().ToString();
            log.Event(c);
        }

        public static void RecordAction(string action)
        {
            if (done) return;
            log.Event(action);
        }

        /// <summary>
        /// Runs only once: it sets done, adds a final "Done" event, renders the trace and releases
        /// the log.
        /// </summary>
        public static string FirstBootLog()
        {
            if (done) return null;
            done = true;
            log.Event("Done");
            var result = log.GenerateTrace();
            log = null;
            return result;
        }
    }
}
