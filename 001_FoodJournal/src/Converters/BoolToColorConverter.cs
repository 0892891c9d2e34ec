/*
 * Maps true to TrueColor and anything else, including null or a non-bool, to FalseColor. As a
 * markup extension it returns itself, so XAML can use it inline and set its colors as properties.
 */
using System;
using System.Globalization;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Converters
{
	public class BoolToColorConverter : IValueConverter, IMarkupExtension
	{
		public Color FalseColor { get; set; }
		public Color TrueColor { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is bool b && b ? TrueColor : FalseColor;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		public object ProvideValue(IServiceProvider serviceProvider) => this;
	}
}
