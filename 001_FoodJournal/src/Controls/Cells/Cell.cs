/*
 * Horizontal row that fills the available width and takes its style from the CellStyle application
 * resource when constructed.
 */
using Xamarin.Forms;

namespace FoodJournal.Controls.Cells
{
    public class Cell : StackLayout
    {
        public Cell()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Style = (Style)Application.Current.Resources["CellStyle"];
        }
    }
}
