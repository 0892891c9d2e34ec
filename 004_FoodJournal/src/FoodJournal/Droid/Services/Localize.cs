using System.Globalization;
using FoodJournal.Framework.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(FoodJournal.Droid.Services.Localize))]
namespace FoodJournal.Droid.Services
{
    /// <summary>
    /// The device's language and region.
    /// </summary>
    public class Localize : ILocalize
    {
        public string GetLocaleInfo() => Java.Util.Locale.Default.ToLanguageTag();

        public string GetCurrentRegion() => Java.Util.Locale.Default.Country;

        /// <summary>
        /// The culture of the device's locale; a locale .NET does not know falls back to its language.
        /// </summary>
        public CultureInfo GetCurrentCultureInfo()
        {
            var locale = Java.Util.Locale.Default;
            try
            {
                return new CultureInfo(locale.ToLanguageTag());
            }
            catch (CultureNotFoundException)
            {
                return new CultureInfo(locale.Language);
            }
        }

        public void SetLocale(CultureInfo ci)
        {
            CultureInfo.CurrentCulture = ci;
            CultureInfo.CurrentUICulture = ci;
        }
    }
}
