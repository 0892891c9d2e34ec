/*
 * Pairs a date with a Period; as a struct it is copied and compared by value.
 */
using System;

using FoodJournal.Framework.Enums;

namespace FoodJournal.Framework.Models
{
	public struct DatePeriod
	{
		public DateTime Date;
		public Period Period;

		public DatePeriod(DateTime date, Period period)
		{
			Date = date;
			Period = period;
		}
	}
}
