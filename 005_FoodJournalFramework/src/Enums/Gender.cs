/*
 * Gender choices, with None at zero as the unset default.
 */
namespace FoodJournal.Framework.Enums
{
	public enum Gender
	{
		None = 0,
		Male = 1,
		Female = 2
	}
}
