/*
 * Two energy units, Kcal at zero and Kj at one.
 */
namespace FoodJournal.Framework.Enums
{
	public enum EnergyUnit
	{
		Kcal = 0,
		Kj = 1
	}
}
