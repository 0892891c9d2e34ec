/*
 * Builds a removable list cell from its XAML layout and passes the layout's remove button to the
 * base class.
 */
using Xamarin.Forms;

namespace FoodJournal.Controls.Cells {
	public partial class DailyTargetCell : BaseRemovableCell {
		public override event System.EventHandler<object> PrimaryEventRaised;
		public override event System.EventHandler<object> SecondaryEventRaised;

		public DailyTargetCell() {
			InitializeComponent();
			// RemoveButton is only assigned by InitializeComponent, so this call must come after
			// it.
			SetRemovedHandler(RemoveButton);
		}
	}
}
