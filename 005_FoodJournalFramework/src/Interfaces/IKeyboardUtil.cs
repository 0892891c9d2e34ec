/*
 * One call that hides the on-screen keyboard.
 */
namespace FoodJournal.Framework.Interfaces
{
	public interface IKeyboardUtil
	{
		void Hide();
	}
}
