/*
 * Starts a share with a title and both plain and HTML message bodies.
 */
namespace FoodJournal.Framework.Interfaces
{
	public interface IShareService
	{
		void StartShareActivity(string Title, string PlainMessage, string HtmlMessage);
	}
}
