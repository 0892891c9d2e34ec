/*
 * Two lock targets: a search result or an entry.
 */
namespace FoodJournal.Framework.Enums
{
	public enum LockType
	{
		SearchResult = 0,
		Entry = 1
	}
}
