/*
 * Height units; Centimeter is zero, so it is the default.
 */
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Models;

namespace FoodJournal.Framework.Enums
{
	public enum HeightUnit
	{
		Centimeter = 0,
		FeetAndInches = 1,
	}
}
