namespace FoodJournal.Framework.Enums
{
	/// <summary>
	/// Persisted in settings; the values must stay stable.
	/// </summary>
	public enum WeightUnit // inside user account
	{
		Kilogram = 0,
		Pounds = 1
	}
}
