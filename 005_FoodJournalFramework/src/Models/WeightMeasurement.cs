/*
 * A dated weight reading. NewDate starts equal to Date, and IsDeleted defaults to false.
 */
using System;

namespace FoodJournal.Framework.Models
{
	public class WeightMeasurement
	{
		public DateTime Date;
		public DateTime NewDate;
		public float Weight;
		public bool IsDeleted;

		public WeightMeasurement(DateTime date, float weight, bool isDeleted = false)
		{
			Date = NewDate = date;
			Weight = weight;
			IsDeleted = isDeleted;
		}
	}
}
