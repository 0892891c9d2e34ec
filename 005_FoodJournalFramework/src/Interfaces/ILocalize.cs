/*
 * Reads locale, region and CultureInfo, and sets the current culture.
 */
using System.Globalization;

namespace FoodJournal.Framework.Interfaces
{
	public interface ILocalize
	{
		string GetLocaleInfo();
		string GetCurrentRegion();
		CultureInfo GetCurrentCultureInfo();
		void SetLocale(CultureInfo ci);
	}
}
