/*
 * Returns the translated text for a key.
 */
namespace FoodJournal.Framework.Interfaces
{
	public interface IInternalization
	{
		string Translate(string key);
	}
}
