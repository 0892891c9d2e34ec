/*
 * Binding converter that returns true for any non-null value and false for null; ConvertBack is
 * not supported and always throws.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace FoodJournal.Converters
{
	public class NullToBoolInverseConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value != null;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new System.NotImplementedException();
		}
	}

}
