/*
 * Builds a FormattedString from a list of (nutrition point, value) pairs. For at most the first
 * four pairs it adds a gray "name: " span and a value span colored by StandardPropertyColor for
 * positions 1 to 4. Any other input gives an empty FormattedString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FoodJournal.Helpers;
using Xamarin.Forms;

namespace FoodJournal.Converters
{
	/// <summary>
	/// Writes an entry's first nutrition values as "name: value, ..." with each value in its
	/// property color, the way FoodItemCell does.
	/// </summary>
	public class PropertyListToFormattedStringConverter : IValueConverter
	{
		private const int CountOfVisibleProperties = 4;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var str = new FormattedString();
			if (!(value is List<Tuple<NutritionPoint, float?>> amountList))
				return str;

			var gray = (Color)Application.Current.Resources["Gray"];
			int count = 1;
			foreach (var item in amountList.Take(CountOfVisibleProperties))
			{
				str.Spans.Add(new Span { Text = $"{item.Item1.GetLocalizedText()}: ", ForegroundColor = gray });
				str.Spans.Add(new Span { Text = item.Item2.ToUIString(), ForegroundColor = StandardPropertyColor.GetColor(count) });
				// A comma follows each item except the fourth and the last. With two items the
				// result reads "A: x, B: y"; with six items, commas follow items 1 to 3 only.
				if (count < CountOfVisibleProperties && count < amountList.Count)
					str.Spans.Add(new Span { Text = ", ", ForegroundColor = gray });
				count++;
			}
			return str;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
