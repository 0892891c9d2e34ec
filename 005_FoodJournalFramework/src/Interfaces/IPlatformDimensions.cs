/*
 * Gives the status bar margin as an int for layout.
 */
namespace FoodJournal.Framework.Interfaces
{
	public interface IPlatformDimensions
	{
		int GetStatusBarMargin();
	}
}
