/*
 * Formats a DateTime with the long date pattern "D" of the culture that the binding passes in, not
 * the thread culture. Any value that is not a DateTime, not only null, also gets DefaultString.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace FoodJournal.Converters
{
	public class DateTimeToStringConverter : IValueConverter
	{
		/// <summary>
		/// Shown for a missing date (null or DateTime.MinValue).
		/// </summary>
		public string DefaultString { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is DateTime date && date != DateTime.MinValue ? date.ToString("D", culture) : DefaultString;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
