/*
 * Onboarding goal choices; NotOffered at zero is the unset default.
 */
namespace FoodJournal.Framework.Enums
{
	public enum OnboardingGoal
	{
		NotOffered = 0,
		None = 1,
		LoseMaintainOrGainWeight = 2,
		TrackSpecificNutritionGoals = 3,
		JustCurious = 4,
		SignIn = 5,
		Other = 6,
		Skip = 7
	}
}
