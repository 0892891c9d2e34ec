/*
 * Menu cell that raises its primary event on a single tap of its item layout, passing the cell's
 * binding context as it is at tap time.
 */
using Xamarin.Forms;

using FoodJournal.MvvmHelpers;
namespace FoodJournal.Controls.Cells {
	public partial class MenuItem : MenuCell {
		public override event System.EventHandler<object> PrimaryEventRaised;
		public MenuItem ()
		{
			InitializeComponent ();

            var tapped = new TapGestureRecognizer
            {
                Command = new SafeCommand(() =>
                {
                    PrimaryEventRaised?.Invoke(this, BindingContext);
                }),
                NumberOfTapsRequired = 1,
            };
            // ItemLayout comes from the XAML loaded by InitializeComponent, so the recognizer can
            // only be attached after that call.
            ItemLayout.GestureRecognizers.Add(tapped);
        }
	}
}
