using Xamarin.Forms;

namespace FoodJournal.Helpers
{
	/// <summary>
	/// ViewCell Extension for standard separator without margins 
	/// </summary>
	public static class ViewCellExtension
	{
		public static void AddBottomSeparator(this ViewCell viewCell)
		{
			
		}
	}
}
