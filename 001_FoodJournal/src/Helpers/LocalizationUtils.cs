using FoodJournal.Resources;
using System;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Utils;
using FoodJournal.Extensions;

namespace FoodJournal.Helpers
{
	/// <remarks>
	/// Instructions on how to add localization files (like AppResources.resx):
	/// 1)Create AppResources.cs with code generation tool. Change the namespace in it appropriately. Or do this:
	/// Custom tool: PublicResXFileCodeGenerator
	/// Namespace:  Apps.Foundation
	/// 2) Add AppResources.resx to project
	/// 
	///  To add a localized andriod/iOS text field, add it to the resx though the custom editor which edits the base class AppResources.resx only in Essentials,
	///  but adds the language extensions to the files for you. Then use File->OpenWith, to open the resx file with the standard editor
	///  and manually add translations there. DO not use this dialog to add anything,
	///  since it'll mess up the ordering and fill the resx files for all languages with the same strings.
	/// 
	/// As soon as you open the resx, Visual Studio gegnerates a AppResources.Designer.cs file, which uses a ResourceManager to load all localized strings.
	/// So thats how you access then strings.
	/// If someone doesn't know about AppResources.resx and tries to access the AppText from Designer.cs it will initialize a new ResourceManager.
	/// This will throw an exception. The ResourceManager tries to find the file and also usees static variables, which are  never set since the resx is never actually loaded,
	/// just the Designer.
	///  
	///  So TLDR, don't use AppText.
	/// </remarks>

	public static class LocalizationUtils
    {
        /// <summary>
        /// Gets the localized text.
        /// </summary>
        /// <returns>The localized text.</returns>
        /// <param name="key">Key.</param>
        public static string GetLocalizedText(string key, string source)
		{
			try
			{
				// A missing key gives null, which is thrown, logged and turned into an empty
				// string.
				var translation = AppResources.ResourceManager.GetString(key, AppResources.Culture);
				if (translation == null)
				{
					throw new ArgumentOutOfRangeException(key);
				}
				return translation;
			}
			catch (Exception ex)
			{
				Logger.Warning(ex, "GetLocalizedText");

				// Fail gracefully by returning nothing
				return string.Empty;
			}
		}

		/// <summary>
		/// Unlike the string overload, this returns null for a missing key instead of logging.
		/// </summary>
		public static string GetHypenated(this Period period)
		{
			var key = "Period_Hyphenated_" + period.ToString();
			return AppResources.ResourceManager.GetString(key, AppResources.Culture);
		}

		public static string GetLocalizedText(this System.Enum e)
		{
			Type type = e.GetType();
			// The key is the enum type name, "_" and the value name, e.g. "Period_" plus the
			// member name.
			string key = type.Name + "_" + e;
			return AppResources.ResourceManager.GetString(key, AppResources.Culture);
		}

		public static string GetDateCaption(DateTime date)
		{
			var today = DateTime.Now.Date;
			
			// Only calendar dates in local time are compared. Beyond one day either way, only the
			// weekday name is shown, so dates a week apart read alike.
			if (date.Date == today)
				return AppResources.Today;
			else if (date.Date == today.AddDays(-1))
				return AppResources.Yesterday;
			else if (date.Date == today.AddDays(1))
				return AppResources.Tomorrow;
			return date.ToString("dddd");
		}

		public static string GetDateTimeCaption(DateTime datetime)
		{
			try
			{
				// The thresholds are checked in order: 30 seconds, 10 minutes, 1 hour. Future
				// times always fall into the first.
				if (datetime > DateTime.Now.AddSeconds(-30))
					return AppResources.SignIn_SyncSecondsAgo;
				if (datetime > DateTime.Now.AddMinutes(-10))
					return AppResources.SignIn_SyncMinutesAgo;
				if (datetime > DateTime.Now.AddHours(-1))
					return AppResources.SignIn_SyncLessThanAnHourAgo;

				// After 1 hour, show today's/yesterday's date & time.

				var time = " " + datetime.ToString("t");

				var today = DateTime.Now.Date;

				if (datetime.Date == today)
					return AppResources.Today + time;
				if (datetime.Date == today.AddDays(-1))
					return AppResources.Yesterday + time;

				return datetime.ToDateUIString() + time;
			}
			catch (Exception ex)
			{
				Logger.Warning(ex, "GetDateTimeCaption");
				// Any failure shows "???" rather than throwing into the UI.
				return "???";
			}
		}
	}
}
