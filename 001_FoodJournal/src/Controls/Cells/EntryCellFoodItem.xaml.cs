/*
 * A ViewCell that loads its XAML layout, then calls AddBottomSeparator on itself.
 */
using Xamarin.Forms;
using FoodJournal.Helpers;

namespace FoodJournal.Controls.Cells
{
	public partial class EntryCellFoodItem : ViewCell
	{
		public EntryCellFoodItem ()
		{
			InitializeComponent ();
            this.AddBottomSeparator();
		}
    }
}
