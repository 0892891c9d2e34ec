/*
 * Ordered exercise frequency levels, with None at zero as the unset default.
 */
namespace FoodJournal.Framework.Enums
{
	public enum ExerciseFrequency
	{
		None = 0,
		LittleOrNone = 1,
		OneThreeTimes = 2,
		ThreeFiveTimes = 3,
		SixSevenTimes = 4,
		VeryHard = 5
	}
}
