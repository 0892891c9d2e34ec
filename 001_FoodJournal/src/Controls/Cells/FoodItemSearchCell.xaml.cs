/*
 * A view cell that picks its lock icon image from the shared static IconPct when each cell is
 * constructed.
 */
using FoodJournal.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls.Cells
{
	public partial class FoodItemSearchCell : ViewCell
	{
		/// <summary>
		/// Positive values select a percentage image, negative values the ad lock, and zero leaves
		/// the icon as set by InitializeComponent.
		/// </summary>
		public static int IconPct;
		public FoodItemSearchCell()
		{
			InitializeComponent();
			if (IconPct > 0)
			{
				// For example, IconPct 50 requests "lock50off".
				lockicon.Source = ImageFileExtension.GetOne("lock" + IconPct + "off");
			}
			if (IconPct < 0)
			{
				lockicon.Source = ImageFileExtension.GetOne("locked_ad");
			}
		}
	}
}
