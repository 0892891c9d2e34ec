/*
 * A logged workout, dated today, built either from free text or from an Exercise. The text-only
 * constructor uses no icon and Exercise.DefaultMinutes. The Exercise constructor copies the icon,
 * minutes, MET and distance, and uses the height unit to get the text and speed.
 */
using System;

using FoodJournal.Framework.Enums;

namespace FoodJournal.Framework.Models
{
	public class Workout
	{
		public DateTime Date;
		public ExerciseIcon Icon;
		public string Text;
		public float Minutes;
		public bool METOverriden;
		public float? MET;
		public float? Calories;
		public bool ShowDistance;
		public float? Distance;
		public float? Kph;
		public string Note;
		public bool IsDeleted;

		public DateTime Created = DateTime.Now;

		public Workout(string Text)
		{
			Date = DateTime.Now.Date;
			Icon = ExerciseIcon.None;
			Minutes = Exercise.DefaultMinutes;
			this.Text = Text;
		}

		public Workout(Exercise exercise, HeightUnit heightUnit)
		{
			Date = DateTime.Now.Date;
			Icon = exercise.Icon;
			Text = exercise.GetText(heightUnit);
			Minutes = exercise.Minutes;
			METOverriden = exercise.METOverridden;
			MET = exercise.MET;
			ShowDistance = exercise.HasDistance;
			Distance = exercise.Distance;
			Kph = exercise.GetKph(heightUnit);
			// A speed of zero is stored as null instead of 0.
			if (Kph == 0) Kph = null;
		}
	}
}
