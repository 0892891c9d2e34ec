/*
 * A list cell that raises PrimaryEventRaised with its current binding context when its layout is
 * tapped once, and hands its remove button to the base removable cell.
 */
using FoodJournal.MvvmHelpers;
using Xamarin.Forms;

namespace FoodJournal.Controls.Cells
{
    public partial class IngredientCell : BaseRemovableCell
    {
        public override event System.EventHandler<object> PrimaryEventRaised;
        public override event System.EventHandler<object> SecondaryEventRaised;

        public IngredientCell()
        {
            // Must run first, because RemoveButton and CellLayout are only set once the XAML is
            // loaded.
            InitializeComponent();

            SetRemovedHandler(RemoveButton);

            // BindingContext is read at tap time, so the event carries whatever item the cell is
            // bound to then.
            var tapGestureRecognizer = new TapGestureRecognizer
            {
                Command = new SafeCommand(() => PrimaryEventRaised?.Invoke(this, BindingContext)),
                NumberOfTapsRequired = 1
            };
            CellLayout.GestureRecognizers.Add(tapGestureRecognizer);
        }
    }
}
