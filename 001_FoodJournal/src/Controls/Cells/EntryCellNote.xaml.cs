/*
 * Builds the note row of the entry list by loading its XAML layout, setting the note thumbnail as
 * its icon and adding a bottom separator.
 */
using Xamarin.Forms;
using FoodJournal.BL.Pictures;
using FoodJournal.Helpers;
using FoodJournal.Models;

namespace FoodJournal.Controls.Cells
{
    public partial class EntryCellNote
    {
        public EntryCellNote()
        {
            InitializeComponent();

            Icon.Source = PictureService.GetItemThumbnail("note");
            this.AddBottomSeparator();
        }
    }
}
