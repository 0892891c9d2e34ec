/*
 * Code-behind for a cell whose constructor only builds the layout declared in its compiled XAML.
 */
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportChartCell
    {
        private const int CountOfVisibleProperties = 4;

        public ReportChartCell()
        {
            InitializeComponent();
        }
    }
}
