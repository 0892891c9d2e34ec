/*
 * Keeps one day's journal as PeriodData records keyed by Period, which are created on demand or
 * replaced whole. The lock covers only the dictionary reads and writes. A returned PeriodData is
 * the stored object itself, so changes made to it show in the day.
 */
using System;
using System.Collections.Generic;
using FoodJournal.Framework.Enums;

namespace FoodJournal.Framework.Models
{
    /// <summary>
    /// One day of the journal, its meals by period. Safe to use from several threads.
    /// </summary>
    public class DateData
    {
        readonly Dictionary<Period, PeriodData> periods = new Dictionary<Period, PeriodData>();

        public DateTime Date { get; }

        public DateData(DateTime date)
        {
            Date = date;
        }

        public PeriodData GetPeriodIfExists(Period period)
        {
            lock (periods)
                return periods.TryGetValue(period, out var data) ? data : null;
        }

        /// <summary>
        /// The period only when it holds entries, or with alsoCountNoteOrTime a note or a time.
        /// </summary>
        public PeriodData GetPeriodIfData(Period period, bool alsoCountNoteOrTime = false)
        {
            var data = GetPeriodIfExists(period);
            if (data == null)
                return null;
            // A period that exists but is empty, such as one made by GetPeriodOrCreate and never
            // filled, counts as having no data and gives null.
            if (data.Entries.Count > 0 || (alsoCountNoteOrTime && (!string.IsNullOrEmpty(data.Note) || data.Time != TimeSpan.Zero)))
                return data;
            return null;
        }

        public PeriodData GetPeriodOrCreate(Period period)
        {
            lock (periods)
            {
                // The lookup and the insert happen under the same lock, so two threads asking for
                // the same period get the same object.
                if (!periods.TryGetValue(period, out var data))
                    periods[period] = data = new PeriodData(period, TimeSpan.Zero, null, new List<Entry>(), DateTime.MinValue);
                return data;
            }
        }

        public void SetPeriod(PeriodData data)
        {
            // Replaces any record for that period; the key comes from data.Period.
            lock (periods)
                periods[data.Period] = data;
        }
    }

    public class PeriodData
    {
        public Period Period { get; }
        public TimeSpan Time { get; set; }
        public string Note { get; set; }
        public List<Entry> Entries { get; }
        public DateTime LastChanged { get; set; }

        public PeriodData(Period period, TimeSpan time, string note, List<Entry> entries, DateTime lastChanged)
        {
            Period = period;
            Time = time;
            Note = note;
            Entries = entries ?? new List<Entry>();
            LastChanged = lastChanged;
        }
    }
}
