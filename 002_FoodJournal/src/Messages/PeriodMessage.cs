/*
 * Carries a date, Period and optional Kind to listeners through the message service on three
 * string-named channels: ContentsChanged, DisplayRequested and RecalcRequested. Each send method
 * builds one PeriodMessage and posts it on the UI thread with the same third argument, false.
 */
using System;
using FoodJournal.Framework;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Interfaces;

namespace FoodJournal.Messages
{
    public class PeriodMessage
    {
        private static IMessageService MessageService = IOCContainer.Resolve<IMessageService>();

        public DateTime Date;
        public Period Period;
        public string Kind;

        public PeriodMessage(DateTime date, Period period, string Kind)
        {
            Date = date;
            Period = period;
            this.Kind = Kind;
        }

        /// <summary>
        /// These constants are the channel names themselves, so subscribers must register under
        /// exactly these strings.
        /// </summary>
        public const string ContentsChanged = "ContentsChanged";
        public const string DisplayRequested = "DisplayRequested";
        public const string RecalcRequested = "RecalcRequested";

        public static void SendContentsChanged(DateTime date)
        {
            // The single-date overload always means Period.None with kind "Date".
            MessageService.SendOnUIThread(new PeriodMessage(date, Period.None, "Date"), ContentsChanged, false);
        }
        public static void SendContentsChanged(DateTime date, Period period, string Kind)
        {
            MessageService.SendOnUIThread(new PeriodMessage(date, period, Kind), ContentsChanged, false);
        }

        public static void SendDisplayRequested(DateTime date, Period period)
        {
            // Display and recalc requests leave Kind null, so handlers reading Kind must allow for
            // that.
            MessageService.SendOnUIThread(new PeriodMessage(date, period, null), DisplayRequested, false);
        }
        public static void SendRecalcRequested(DateTime date, Period period)
        {
            MessageService.SendOnUIThread(new PeriodMessage(date, period, null), RecalcRequested, false);
        }
    }
}
