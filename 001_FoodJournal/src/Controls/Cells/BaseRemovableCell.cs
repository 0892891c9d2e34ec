/*
 * Gives removable cells a shared Removed event. A subclass passes its remove button to
 * SetRemovedHandler. A single tap dims the button to half opacity for 200 ms, restores it, then
 * raises Removed with the button's binding context as the payload.
 */
using System;
using System.Threading.Tasks;
using FoodJournal.Interfaces;
using FoodJournal.MvvmHelpers;
using Xamarin.Forms;

namespace FoodJournal.Controls.Cells
{
    public abstract class BaseRemovableCell : ContentView, IContainerCell
    {
        protected void SetRemovedHandler(StackLayout removeButton)
        {
            var tap = new TapGestureRecognizer();
            tap.Command = new SafeCommand(new Action(async () =>
            {
                removeButton.Opacity = 0.5;
                await Task.Delay(200);
                removeButton.Opacity = 1;
                Removed?.Invoke(this, removeButton.BindingContext);
            }));
            tap.NumberOfTapsRequired = 1;
            removeButton.GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// Subclasses must supply the primary and secondary events; only Removed is raised here.
        /// </summary>
        public abstract event EventHandler<object> PrimaryEventRaised;
        public abstract event EventHandler<object> SecondaryEventRaised;
        public event EventHandler<object> Removed;
    }
}
