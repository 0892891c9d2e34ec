/*
 * Rating: a native prompt, gated by HasNativeRatingPrompt, or navigation to a rating page.
 */
namespace FoodJournal.Framework.Interfaces
{
	public interface IRatingService
	{
		bool HasNativeRatingPrompt { get; }
		void ShowNativeRatingPrompt();

		void NavigateToRatingPage();
	}
}
