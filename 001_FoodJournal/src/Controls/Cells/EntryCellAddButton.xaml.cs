/*
 * A list cell whose layout comes from its XAML markup, extended with AddBottomSeparator.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FoodJournal.Framework.Models;
using FoodJournal.Helpers;
using FoodJournal.Controls.Containers;

namespace FoodJournal.Controls.Cells
{
    public partial class EntryCellAddButton : ViewCell
    {
        public EntryCellAddButton()
        {
            InitializeComponent();

            // This runs after InitializeComponent, so the XAML content already exists when
            // AddBottomSeparator is applied.
            this.AddBottomSeparator();
        }
    }
}
