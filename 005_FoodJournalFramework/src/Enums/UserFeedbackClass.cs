/*
 * Feedback ratings ordered from none through NeedsWork and Fine to Love.
 */
namespace FoodJournal.Framework.Enums
{
	public enum UserFeedbackClass
	{
		none = 0,
		NeedsWork = 1,
		Fine = 2,
		Love = 3
	}
}
