/*
 * Grades the quality of food data and converts each grade to and from a one-character key or its
 * enum name. The key string maps a value to the character at its own index. For example, Site = 7
 * maps to "7" and SiteSuspect = 11 maps to "b". IsHighQualityRating groups the values by their
 * numeric order, so any new value must be placed with that order in mind.
 */
using System;

using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Models;

namespace FoodJournal.Framework.Enums
{
	public enum QualityRating
	{
		none = 0,
		USDA = 1,
		USDANoServings = 2,
		USDATranslatedRT = 3,
		USDATrandlatedNotRT = 4,
		USDATranslatedRTNoServings = 5,
		USDATrandlatedNotRTNoServings = 6,
		Site = 7,
		SiteNoServings = 8,
		SiteFewNutritionPoints = 9,
		SiteFewNutritionPointsNoServings = 10,
		SiteSuspect = 11
	}

	public static class QualityRatingExtensions
	{
		static string key = "0123456789abcdefghijklmnopqrstuvwxyz";
		public static QualityRating ParseQualityRatingKey(this string input)
		{
			// IndexOf returns -1 for a key that is not found, and the unchecked cast turns that
			// into a value outside the enum.
			return (QualityRating)key.IndexOf(input);
		}
		public static string ToKey(this QualityRating input)
		{
			// Substring throws ArgumentOutOfRangeException for a value below zero or above 35.
			return key.Substring((int)input, 1);
		}


		public static QualityRating ParseQualityRating(this string value)
		{
			if (!Enum.TryParse(value, out QualityRating result))
				return QualityRating.none;

			return result;
		}

		public static bool IsHighQualityRating(this QualityRating QualityRating)
		{
			// Returns true for 1 to 7, USDA through Site, which includes the USDA no-servings and
			// translated variants. Returns false for none and for 8 and above.
			return QualityRating > QualityRating.none &&
				   QualityRating <= QualityRating.Site;
		}
	}
}
