/*
 * Shows a dialog as an overlay on a Grid and removes it again; ShowDialogFor stores the grid in
 * static state that HideDialog reads later.
 */
using System.Linq;
using FoodJournal.Controls.Modal;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using Xamarin.Forms;

namespace FoodJournal.Helpers
{
    public class ModalHelper
    {
        /// <summary>
        /// Null when no overlay is shown, in which case HideDialog only hides the keyboard.
        /// </summary>
        static Grid _showing;
        public static void ShowDialogFor(ContentPage parent,ContentView dialogControl,Grid grid)
        {
            var g =  grid ?? parent.Content as Grid;
            
            if (g == null)
                return;

            _showing = g;

            var holder = new ModalHolder(dialogControl)
            {
                Opacity = 0
            };

            if (g.ColumnDefinitions.Any())
                Grid.SetColumnSpan(holder, g.ColumnDefinitions.Count);

            if (g.RowDefinitions.Any())
                Grid.SetRowSpan(holder, g.RowDefinitions.Count);

            // Any earlier ModalHolder is dropped first, so at most one overlay sits in the grid;
            // ToList copies the children so removing inside the loop is allowed.
            foreach(var view in g.Children.ToList())
            {
                if(view is ModalHolder)
                    g.Children.Remove(view);
            }

            g.Children.Add(holder);

            holder.FadeTo(1, 250);
        }


        public static void HideDialog()
        {
           
            var ikb = IOCContainer.Resolve<IKeyboardUtil>();
            ikb.Hide();


            var parent = _showing;
            if (parent == null)
                return;

            // Removes the last child, which is the holder only if nothing was appended to the grid
            // after ShowDialogFor.
            parent.Children.RemoveAt(parent.Children.Count - 1);
            _showing = null;
        }
    }
}
