/*
 * Shows a serving size as a cell, passes its remove button to the base class's removal handling,
 * and turns a single tap anywhere on its layout into PrimaryEventRaised.
 */
using System;
using FoodJournal.MvvmHelpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls.Cells
{
    public partial class ServingSizeReadOnlyCell : BaseRemovableCell
    {
        public override event EventHandler<object> PrimaryEventRaised;
        public override event EventHandler<object> SecondaryEventRaised;

        public ServingSizeReadOnlyCell()
        {
            InitializeComponent();

            SetRemovedHandler(RemoveButton);

            var tap = new TapGestureRecognizer
            {
                Command = new SafeCommand(() => PrimaryEventRaised?.Invoke(this, BindingContext)),
                NumberOfTapsRequired = 1,
            };

            CellLayout.GestureRecognizers.Add(tap);
        }
    }
}
