/*
 * Plan choices kept in UserSettings, with None at zero as the unset default.
 */
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Models;

namespace FoodJournal.Framework.Enums
{
	public enum Program
	{
		None = 0,
		SlowAndSteady = 1,
		Normal = 2,
		LittleFaster = 3,
		Faster = 4
	}
}
