/*
 * Day periods stored as int: None at zero, meals and snacks 1 to 9, and Exercise at 10.
 */
namespace FoodJournal.Framework.Enums
{
	public enum Period : int
	{
		None = 0,
		Breakfast = 1,
		Lunch = 2,
		Dinner = 3,
		Snack = 4,
		SnackMorning = 5,
		SnackEarlyAfternoon = 6,
		SnackAfternoon = 7,
		SnackEvening = 8,
		SnackMidnight = 9,
		Exercise = 10
	}
}
