/*
 * Improvement feedback reasons, with none at zero as the unset default.
 */
namespace FoodJournal.Framework.Enums
{
	public enum UserFeedbackImprove
	{
		none = 0,
		HardToUnderstand = 1,
		MissingFeature = 2,
		SomethingElse = 3
	}
}
