namespace FoodJournal.Framework.Enums
{
	/// <summary>
	/// Persisted in settings; the values must stay stable.
	/// </summary>
	public enum PortionSizeUnit // inside user account
	{
		Gram = 0,
		Ounces = 1
	}
}
