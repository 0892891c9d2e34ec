/*
 * Standard nutrition properties with fixed numbers: Amount and Weight first, then calories,
 * macronutrients, minerals and vitamins, with EnergyKJ last.
 */
namespace FoodJournal.Framework.Enums
{
	public enum StandardProperty
	{
		None = 0,
		Amount = 1,
		Weight = 2,
		Calories = 3,
		Protein = 4,
		TotalFat = 5,
		Carbs = 6,
		Fiber = 7,
		Sugar = 8,
		SatFat = 9,
		MonoFat = 10,
		PolyFat = 11,
		Calcium = 12,
		Iron = 13,
		Potassium = 14,
		Sodium = 15,
		Cholesterol = 16,
		VitaminC = 17,
		VitaminD = 18,
		EnergyKJ = 19
	}
}
