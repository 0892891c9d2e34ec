/*
 * Binding converter that negates a boolean value; a null or non-boolean value makes the unboxing
 * cast throw, and ConvertBack always throws.
 */
using System.Globalization;
using System;

using Xamarin.Forms;

namespace FoodJournal.Converters
{
	public class BoolInverseConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(bool)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
