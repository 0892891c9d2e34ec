/*
 * A list cell that hands its RemoveButton to the base class's SetRemovedHandler and, on a single
 * tap of its layout, raises PrimaryEventRaised with the item the cell is bound to.
 */
using System;
using Xamarin.Forms;
using FoodJournal.MvvmHelpers;

namespace FoodJournal.Controls.Cells
{
    public partial class ReminderCell : BaseRemovableCell
    {
        public override event EventHandler<Object> PrimaryEventRaised;
        public override event EventHandler<Object> SecondaryEventRaised;

        public ReminderCell()
        {
            InitializeComponent();

            SetRemovedHandler(RemoveButton);

            TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer
            {
                Command = new SafeCommand(() =>
                {
                    // Sends the cell's BindingContext read at tap time, so subscribers get the
                    // bound item; with no subscribers the tap does nothing.
                    this.PrimaryEventRaised?.Invoke(this, this.BindingContext);
                }),
                NumberOfTapsRequired = 1
            };

            this.ReminderCellLayout.GestureRecognizers.Add(gestureRecognizer);
        }
    }
}
