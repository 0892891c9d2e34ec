/*
 * Reminder frequency choices, with None at zero as the unset default.
 */
namespace FoodJournal.Framework.Enums
{
	public enum ReminderFrequency
	{
		None = 0,
		ForEveryMeal = 1,
		OncePerDay = 2,
		Disabled = 3,
		Custom = 4
	}
}
