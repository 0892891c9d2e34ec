/*
 * Code-behind for a XAML-defined content view; its layout comes entirely from compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls.Cells {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UpgradeButtonCell : ContentView {
		public UpgradeButtonCell() {
			// Loads the compiled XAML, so child elements exist only after this call.
			InitializeComponent();
		}
	}
}
