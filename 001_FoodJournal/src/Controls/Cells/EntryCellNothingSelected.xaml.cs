/*
 * A Xamarin.Forms list cell whose entire layout comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls.Cells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EntryCellNothingSelected : ViewCell {
		public EntryCellNothingSelected () {
			// Builds the XAML-declared views; until this runs the cell has none.
			InitializeComponent ();
		}
	}
}
