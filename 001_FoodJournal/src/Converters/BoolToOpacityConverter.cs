/*
 * Maps a bound flag to opacity: true gives 1.0, and false, null or any non-bool value gives 0.0.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace FoodJournal.Converters
{
	public class BoolToOpacityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Shows the icon only when the flag is set.
			return value is bool b && b ? 1.0 : 0.0;
		}

		/// <summary>
		/// Only the one-way direction works; a binding that writes back through this converter
		/// throws.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
