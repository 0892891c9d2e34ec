using System;
using FoodJournal.Interfaces;
using Xamarin.Forms;

namespace FoodJournal.Controls.Cells
{
    /// <summary>
    /// A menu row for MenuItemsContainer; it only raises the primary event (the row was tapped).
    /// </summary>
    public abstract class MenuCell : ContentView, IContainerCell
    {
        public abstract event EventHandler<object> PrimaryEventRaised;
        public event EventHandler<object> SecondaryEventRaised { add { } remove { } }
        public event EventHandler<object> Removed { add { } remove { } }
    }
}
