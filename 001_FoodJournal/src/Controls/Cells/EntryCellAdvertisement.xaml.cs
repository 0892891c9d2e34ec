/*
 * A list cell that loads its XAML-defined layout and then calls AddBottomSeparator on itself.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FoodJournal.Framework.Models;
using FoodJournal.Helpers;
using FoodJournal.Controls.Containers;

namespace FoodJournal.Controls.Cells
{
    public partial class EntryCellAdvertisement : ViewCell
    {
        public EntryCellAdvertisement()
        {
            InitializeComponent();

            // This is ordered after InitializeComponent, so the loaded XAML content is in place
            // before the separator call.
            this.AddBottomSeparator();
        }
    }
}
