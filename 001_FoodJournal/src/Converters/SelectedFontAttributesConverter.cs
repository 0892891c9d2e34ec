/*
 * Returns Bold for true and None for anything else, null included. As a markup extension it
 * returns itself, so XAML can use it inline without a resource entry.
 */
using System;
using System.Globalization;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Converters
{
	public class SelectedFontAttributesConverter : IValueConverter, IMarkupExtension
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is bool b && b ? FontAttributes.Bold : FontAttributes.None;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		public object ProvideValue(IServiceProvider serviceProvider) => this;
	}
}
