/*
 * Yields true only for an ICollection with at least one item. For example, a view bound through
 * IsVisible hides while its list is empty. Null and non-collection values give false.
 */
using System;
using System.Collections;
using System.Globalization;

using Xamarin.Forms;

namespace FoodJournal.Converters
{
	public class ListToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is ICollection list && list.Count > 0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
