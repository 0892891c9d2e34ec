/*
 * Meal and snack slots numbered from zero, with Breakfast first.
 */
namespace FoodJournal.Framework.Enums
{
	public enum Mealtime
	{
		Breakfast = 0,
		Lunch = 1,
		Dinner = 2,
		Snack = 3,
		SnackMorning = 4,
		SnackEarlyAfternoon = 5,
		SnackAfternoon = 6,
		SnackEvening = 7,
		SnackMidnight = 8
	}
}
