/*
 * Chooses the radio_on image for true and radio_off for anything else, null included, through
 * ImageFileExtension.GetOne. A selection flag can then drive an Image source.
 */
using System;
using System.Globalization;

using FoodJournal.Helpers;
using Xamarin.Forms;

namespace FoodJournal.Converters
{
	public class RadioButtonImageSourceConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return ImageFileExtension.GetOne(value is bool b && b ? "radio_on" : "radio_off");
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
