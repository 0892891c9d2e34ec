using FoodJournal.Controls.Cells;

namespace FoodJournal.Controls.Containers
{
    /// <summary>
    /// Lists the report charts, one chart section per item.
    /// </summary>
    public class ReportChartItemsContainer : ItemsContainer
    {
        public ReportChartItemsContainer()
        {
            CellType = typeof(ReportChartCell);
        }
    }
}
