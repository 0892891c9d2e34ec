/*
 * Implements IInternalization by looking each key up through LocalizationUtils with the fixed
 * second argument "iinternalization".
 */
using FoodJournal.Framework.Interfaces;
using FoodJournal.Helpers;

namespace FoodJournal.Services
{
	public class InternationalizationService : IInternalization
	{
		#region implementing FoodJournal.Framework.Interfaces.IInternalization
		public string Translate(string key)
		{
			return LocalizationUtils.GetLocalizedText(key, "iinternalization");
		}
		#endregion 

	}
}
