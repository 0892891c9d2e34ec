using System;
using System.Globalization;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Converters
{
	public class SelectedFontColorConverter : IValueConverter, IMarkupExtension
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The tabs sit on the primary color: the selected one is white, the others dimmed.
			return value is bool b && b ? Color.White : Color.White.MultiplyAlpha(0.7);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		public object ProvideValue(IServiceProvider serviceProvider) => this;
	}
}
