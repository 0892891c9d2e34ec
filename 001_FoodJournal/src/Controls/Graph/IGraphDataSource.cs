/*
 * Describes what a graph asks its data for: series names and columns, a scale that the source may
 * adjust by reference from the old one, y-axis labels and colors, an optional goal, and clicks on
 * bars and legend entries. It also says whether to draw lines, with extension points in either
 * direction.
 */
namespace FoodJournal.Controls.Graph
{
    public interface IGraphDataSource
    {
        int FixedColumnCount { get; }
        int OnlySerie { get; }
        string[] GetSeries();
        FoodJournal.Controls.Graph.GraphBarColumn GetColumn(int column);
        void GetScale(ref double min, ref double max, double oldmin, double oldmax);
        string[] CustomYAxis(double ScaleMin, double ScaleDelta);
        void GetColors(System.Collections.Generic.List<FoodJournal.Controls.Graph.GraphSeries> series);
        double? GetGoal();
        bool BarClicked(int column, int serie);
        bool LegendClicked(int serie);
        FoodJournal.Controls.Graph.RenderParameters GetRenderParameters();
        bool IsSerieAlwaysActive(int serie);
        bool IsLineMode();
        FoodJournal.Controls.Graph.ExtendedLinePoint GetLineExtension(int column, bool forward);
    }
}
