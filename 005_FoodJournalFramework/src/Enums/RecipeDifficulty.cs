/*
 * Recipe difficulty levels, with None at zero as the unset default.
 */
namespace FoodJournal.Framework.Enums
{
	public enum RecipeDifficulty
	{
		None = 0,
		Easy = 1,
		Medium = 2,
		Hard = 3
	}
}
