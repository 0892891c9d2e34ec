/*
 * A removable cell whose layout raises PrimaryEventRaised on a single tap, passing the cell's
 * BindingContext as the payload.
 */
using System;
using Xamarin.Forms;

namespace FoodJournal.Controls.Cells
{
	public partial class WelcomeOptionCell : BaseRemovableCell
	{
		public override event EventHandler<object> PrimaryEventRaised;
		public override event EventHandler<object> SecondaryEventRaised;

		public WelcomeOptionCell()
		{
			InitializeComponent();

			// BindingContext is read at tap time, so the payload follows any rebinding of the
			// cell.
			var tapinformation =
				new TapGestureRecognizer
				{
					Command = new MvvmHelpers.SafeCommand(() => PrimaryEventRaised?.Invoke(this, BindingContext)),
					NumberOfTapsRequired = 1
				};

			CellLayout.GestureRecognizers.Add(tapinformation);
		}
	}
}
