/*
 * Turns a single tap on the cell's layout into PrimaryEventRaised, passing the cell's bound item.
 */
using FoodJournal.MvvmHelpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LeftOptionCell : BaseRemovableCell
    {
        public override event EventHandler<object> PrimaryEventRaised;
        public override event EventHandler<object> SecondaryEventRaised;

        public LeftOptionCell()
        {
            // Must run first, because it loads the XAML that creates CellLayout, which the next
            // line uses.
            InitializeComponent();

            // BindingContext is read when the tap fires, so handlers get the currently bound item,
            // and the tap does nothing when no handler is attached.
            CellLayout.GestureRecognizers.Add(new TapGestureRecognizer { Command = new SafeCommand( () => PrimaryEventRaised?.Invoke(this, BindingContext)), NumberOfTapsRequired = 1 });
        }
    }
}
