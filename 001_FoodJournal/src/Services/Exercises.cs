/*
 * Builds the built-in list of exercises with their MET values. The MakeExercise overloads make one
 * entry from an icon or word, with an optional localized specification. MakeExercises yields a
 * base entry followed by one speed entry per StandardOption, each with km/h and mph labels.
 * GetStandardMETFormula gives quadratic MET-from-mph formulas for three icons. GetCommonExercises
 * puts all of these together and sorts them by SortKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FoodJournal.Helpers;
using FoodJournal.Resources;

namespace FoodJournal.Services
{
	public class Exercises
	{
		/// <summary>
		/// The two constructors differ. With a specification, MinPerMile stays 0. Without one,
		/// MinPerMile is derived from MPH, and MakeExercises uses that to choose the label style.
		/// </summary>
		private class StandardOption
		{
			public ExerciseWord Specification;

			public float MPH;
			public float KPH;

			public float MinPerMile;

			public StandardOption(ExerciseWord specification, float MPH, float KPH)
			{
				this.Specification = specification;
				this.MPH = MPH;
				this.KPH = KPH;
			}
			public StandardOption(float MPH, float KPH)
			{
				this.MPH = MPH;
				this.KPH = KPH;
				// For example, 8 mph gives 60 / 8 = 7.5 minutes per mile.
				this.MinPerMile = 60.0f / MPH;
			}
		}

		private static Exercise MakeExercise(ExerciseIcon icon, float MET)
		{
			return new Exercise(icon, icon.GetLocalizedText(), null, MET, false);
		}

		private static Exercise MakeExercise(ExerciseIcon icon, ExerciseWord specification, float MET)
		{
			return new Exercise(icon, icon.GetLocalizedText(), specification.GetLocalizedText(), MET, false);
		}

		private static Exercise MakeExercise(ExerciseWord text, ExerciseIcon icon, float MET)
		{
			return new Exercise(icon, text.GetLocalizedText(), null, MET, false);
		}
		private static Exercise MakeExercise(ExerciseWord text, ExerciseIcon icon, ExerciseWord specification, float MET)
		{
			return new Exercise(icon, text.GetLocalizedText(), specification.GetLocalizedText(), MET, false);
		}

		private static IEnumerable<Exercise> MakeExercises(string exercise, ExerciseIcon icon, float StandardMET, StandardOption[] standardOptions)
		{
			// The first item carries no specification, StandardMET and true. The rest use the
			// speed-based Exercise constructor, which is given no MET.
			yield return new Exercise(icon, exercise, null, StandardMET, true);

			foreach (StandardOption option in standardOptions)
			{
				// This is computed for every option but only appears in the labels when MinPerMile
				// is 0.
				var specification = option.Specification.GetLocalizedText();

				var kphString = string.Format(AppResources.PerHour, AppResources.HeightUnit_Kilometer);
				var mphString = string.Format(AppResources.PerHour, AppResources.HeightUnit_Mile);

				string kph = string.Format("{0}, {1} {2}", specification, option.KPH, kphString);
				string mph = string.Format("{0}, {1} {2}", specification, option.MPH, mphString);
				// Options built without a specification get labels without it, and the mph label
				// gains minutes per mile. For example, StandardOption(6f, 10f) gives "10 " plus
				// the km/h unit, and "6 " plus the mph unit, "/ 10 " and the min/mile text.
				// Numbers are formatted with the current culture.
				if (option.MinPerMile > 0)
				{
					kph = string.Format("{0} {1}", option.KPH, kphString);
					mph = string.Format("{0} {1} / {2} {3}", option.MPH, mphString, option.MinPerMile, AppResources.Speed_minpermile);

				}

				yield return new Exercise(icon, exercise, option.KPH, option.MPH, kph, mph);
			}
		}

		public static Func<float, float> GetStandardMETFormula(ExerciseIcon exercise)
		{
			Func<float, float> formula;
			switch (exercise)
			{
				case ExerciseIcon.Running:
					// For 6 mph: 0.0312*36 + 1.104*6 + 1.154 = 1.1232 + 6.624 + 1.154 ≈ 8.90.
					formula = (mph) => { return 0.0312f * (float)Math.Pow(mph, 2) + 1.104f * mph + 1.154f; };
					return formula;

				case ExerciseIcon.Walking:
					// For 3 mph: 0.0188*9 + 0.3158*3 + 0.9895 = 0.1692 + 0.9474 + 0.9895 ≈ 2.11.
					formula = (mph) => { return 0.0188f * (float)Math.Pow(mph, 2) + 0.3158f * mph + 0.9895f; };
					return formula;
				case ExerciseIcon.Swimming:
					// For 2 mph: 0.1532*4 + 0.3667*2 + 1 = 0.6128 + 0.7334 + 1 ≈ 2.35.
					formula = (mph) => { return 0.1532f * (float)Math.Pow(mph, 2) + 0.3667f * mph + 1; };
					return formula;
				default:
					// Every other icon gets null, so callers must check before invoking the
					// formula.
					return null;
			}

		}

		public static List<Exercise> GetCommonExercises()
		{
			List<Exercise> list = new List<Exercise>();

			list.Add(MakeExercise(ExerciseIcon.Frisbee, 6.5f));
			list.Add(MakeExercise(ExerciseIcon.Housework, 12.8f));
			list.Add(MakeExercise(ExerciseIcon.Dancing, 7.8f));
			list.Add(MakeExercise(ExerciseIcon.Lifting, 5.3f));
			list.Add(MakeExercise(ExerciseIcon.Gardening, 5.8f));
			list.Add(MakeExercise(ExerciseIcon.Gardening, ExerciseWord.RakingLeaves, 7.5f));
			list.Add(MakeExercise(ExerciseIcon.Carpentry, 8.3f));
			list.Add(MakeExercise(ExerciseIcon.ShootingHoops, 10f));
			list.Add(MakeExercise(ExerciseIcon.Pilates, 7.3f));
			list.Add(MakeExercise(ExerciseIcon.Fishing, 7.8f));

			// Walking
			list.AddRange(MakeExercises(ExerciseIcon.Walking.GetLocalizedText(), ExerciseIcon.Walking, 7.0f,
				new[]
				{
					new StandardOption(ExerciseWord.Slow, 10f, 18f),
					new StandardOption(ExerciseWord.Moderate, 12f, 22f),
					new StandardOption(ExerciseWord.Fast, 15f, 25f),
					new StandardOption(ExerciseWord.VeryFast, 18f, 30f)
				}));

			// Running
			list.AddRange(MakeExercises(ExerciseIcon.Running.GetLocalizedText(), ExerciseIcon.Running, 7.0f,
				new[]
				{
					new StandardOption(4f, 5f), new StandardOption(6f, 10f), new StandardOption(8f, 12.5f),
					new StandardOption(10f, 15f), new StandardOption(12f, 20f), new StandardOption(14f, 25)
				}));
			// Uses the Running icon under the Treadmill title. Because these options have
			// specifications, the labels show them and no minutes per mile.
			list.AddRange(MakeExercises(ExerciseWord.Treadmill.GetLocalizedText(), ExerciseIcon.Running, 7.0f,
				new[]
				{
					new StandardOption(ExerciseWord.Slow, 4f, 5f),
					new StandardOption(ExerciseWord.Moderate, 8f, 12.5f),
					new StandardOption(ExerciseWord.Fast, 12f, 20f)
				}));


			// Swimming
			list.AddRange(MakeExercises(ExerciseIcon.Swimming.GetLocalizedText(), ExerciseIcon.Swimming, 2.9f,
				new[]
				{
					new StandardOption(ExerciseWord.VerySlow, 1.5f, 2.5f),
					new StandardOption(ExerciseWord.Slow, 2f, 3f),
					new StandardOption(ExerciseWord.Moderate, 3f, 4f),
					new StandardOption(ExerciseWord.Fast, 3.5f, 5f),
					new StandardOption(ExerciseWord.VeryFast, 4f, 6f)
				}));

			list.Add(MakeExercise(ExerciseIcon.Yoga, 3.0f));

			list.Add(MakeExercise(ExerciseIcon.Cycling, ExerciseWord.Bicycling_FasterThan20MPH, 2.5f));
			list.Add(MakeExercise(ExerciseIcon.Cycling, ExerciseWord.Bicycling_Faster_than15_lessthan20MPH, 2));
			list.Add(MakeExercise(ExerciseIcon.Cycling, ExerciseWord.Bicycling_Faster_than10_lessthan12MPH, 3.3f));

			list.Add(MakeExercise(ExerciseIcon.Boxing, 5.3f));


			// These three entries show the AmericanFootball icon under the Baseball title and
			// differ only in specification and MET.
			list.Add(MakeExercise(ExerciseWord.Baseball, ExerciseIcon.AmericanFootball, ExerciseWord.Baseball_NonCompetitive, 2.3f));
			list.Add(MakeExercise(ExerciseWord.Baseball, ExerciseIcon.AmericanFootball, ExerciseWord.Moderate, 4f));
			list.Add(MakeExercise(ExerciseWord.Baseball, ExerciseIcon.AmericanFootball, ExerciseWord.Baseball_College, 6f));

			list.Add(MakeExercise(ExerciseIcon.Calisthenics, ExerciseWord.Calisthenics_Heavy, 5.8f));
			list.Add(MakeExercise(ExerciseIcon.Calisthenics, ExerciseWord.Fast, 9.8f));
			list.Add(MakeExercise(ExerciseIcon.Calisthenics, ExerciseWord.Calisthenics_Moderate, 4.8f));

			// The sort sets the final order, so the order of adds above does not matter. OrderBy
			// is stable, so entries with equal keys keep their add order.
			list = list.OrderBy(r => r.SortKey).ToList();

			return list;
		}
	}
}
