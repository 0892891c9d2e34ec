/*
 * Turns a XAML resource key given as Text into its localized string, or empty text if the key is
 * null or missing.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Helpers
{
	[ContentProperty("Text")]
	public class TranslateExtension :  IMarkupExtension
	{
		public string Text { get; set; }

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			if (Text == null)
				return "";

			return LocalizationUtils.GetLocalizedText(Text, "extension");
		}
	}
}
