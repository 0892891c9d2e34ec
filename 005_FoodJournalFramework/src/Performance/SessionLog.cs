using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Threading;
using FoodJournal.Framework.Interfaces;
using Microsoft.AppCenter.Analytics;

namespace FoodJournal.Framework.Performance
{
    /// <summary>
    /// The traditional application of a tracelog is to provide a semantic breadcrumb that makes
    /// sense of the divergence of view of "the truth as the programmer thought he/she wrote it"
    /// and "the truth as the platform thinks the program is currently being operated" as witnessed 
    /// by some abstract notion of glass-box control flow coverage.  ie. Defect directed testing.
    /// 
    /// </summary>
    public class SessionLog
    {
        public DateTime StartTime;
        ConcurrentStack<SessionEvent> events;

        class SessionEvent
        {
            public string Key { get; set; }
            public string Data { get; set; }
            public int ThreadID { get; set; }
            public long Time { get; set; }
            public int Memory { get; set; }
        }

        static int threadcount;
        static ThreadLocal<int> threadids = new ThreadLocal<int>();

        int UIThreadID;

        Stopwatch stopwatch;
        public SessionLog()
        {
            events = new ConcurrentStack<SessionEvent>();
            StartTime = DateTime.Now;
            stopwatch = new Stopwatch();
            stopwatch.Start();
        }

        public long ElapsedTime
        {
            get { return stopwatch.ElapsedMilliseconds; }
        }

        static int ThreadId()
        {
            if (!threadids.IsValueCreated) threadids.Value = Interlocked.Increment(ref threadcount);
            return threadids.Value;
        }

        public void SetUIThreadID()
        {
            UIThreadID = ThreadId();            
        }

        public bool IsUIThreadID
        { 
            get { return ThreadId() == UIThreadID; }
        }

        public void Clear()
        {
            events.Clear();
        }

        public void Trace(string key, string data = null, bool offUI = false)
        {            
            var ThreadID = ThreadId();
            var Time = stopwatch.ElapsedMilliseconds;
            var Memory = (int) (GC.GetTotalMemory(forceFullCollection: false)/1000L);            

            if (data?.Length > 60) data = data.Substring(0, 57) + "...";
            events.Push(new SessionEvent { Key = key, Data = data, ThreadID = ThreadID, Time = Time, Memory = Memory });
        }

        public void Event(string key, string data = null, System.Collections.Generic.IDictionary<string,string> properties = null)
        {
            #if !DEBUG
            Analytics.TrackEvent(key, properties);
            #endif
            Trace(key, data, false);
        }

        public string GenerateTrace()
        {
            var result = new StringBuilder(5000);
            foreach (var item in events)
            {
                result.Append(item.Time);
                result.Append(":");
                result.Append(item.Memory);
                result.Append(":");
                result.Append(item.Key);
                if (item.ThreadID == UIThreadID) result.Append("(UI)");
                if (!string.IsNullOrEmpty(item.Data))
                {
                    result.Append(", ");
                    result.AppendLine(item.Data);
                }
                else
                    result.AppendLine();
            }
            return result.ToString();
        }
    }
}
