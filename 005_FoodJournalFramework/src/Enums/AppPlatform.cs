/*
 * Lists the app platforms and parses a string into one, returning unknown whenever Enum.TryParse
 * rejects the string.
 */
using System;

namespace FoodJournal.Framework.Enums
{
	public enum AppPlatform
	{
		unknown = 0,
		Android = 1,
		iOS = 2,
		UWP = 3,
		Amazon = 4,
		PayPal = 5
	}

	public static class AppPlatformExtensions
	{
		public static AppPlatform ParseAppPlatform(this string value)
		{
			if (!Enum.TryParse(value, out AppPlatform result))
				return AppPlatform.unknown;

			return result;
		}
	}
}
