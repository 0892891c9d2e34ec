/*
 * Code-behind whose constructor only loads the compiled XAML, so the cell's content is defined
 * there.
 */
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectableCell
    {
        public SelectableCell()
        {
            InitializeComponent();
        }
    }
}
