using System;
using System.Collections.Generic;
using FoodJournal.Controls.Graph;
using FoodJournal.Framework.Models;
using FoodJournal.Helpers;

namespace FoodJournal.Models
{
    /// <summary>
    /// Report chart of one nutrient: a bar per day with the day's total, today at the right, and
    /// the daily goal as a line. Index picks the nutrient's colour.
    /// </summary>
    public class GraphModel : BaseModel, IGraphDataSource
    {
        readonly NutritionPoint property;
        readonly int index;

        public GraphModel(NutritionPoint property, int index)
        {
            this.property = property;
            this.index = index;
        }

        public int FixedColumnCount => 0;
        public int OnlySerie => -1;

        public string[] GetSeries() => new[] { property.GetLocalizedText() };

        /// <summary>
        /// Column 0 is today, 1 yesterday and so on, back to the install day but at least
        /// Graph.MINCOLUMNS days.
        /// </summary>
        public GraphBarColumn GetColumn(int column)
        {
            if (column > Math.Max(AppStats.GetDaysSinceInstall, Graph.MINCOLUMNS))
                return null;
            var date = DateTime.Today.AddDays(-column);
            return new GraphBarColumn
            {
                text = date.Day.ToString(),
                shaded = date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday,
                barheight = new double[] { Storage.GetPropertyTotal(date, property).Total }
            };
        }

        public void GetScale(ref double min, ref double max, double oldmin, double oldmax)
        {
            min = 0;
            if (max <= 0)
                max = 1;
        }

        public string[] CustomYAxis(double ScaleMin, double ScaleDelta) => null;

        public void GetColors(List<GraphSeries> series)
        {
            series[0].color = StandardPropertyColor.GetColor(index);
        }

        public double? GetGoal() => UserSettings.GetDailyTarget(property);
        public bool BarClicked(int column, int serie) => false;
        public bool LegendClicked(int serie) => false;
        public RenderParameters GetRenderParameters() => null;
        public bool IsSerieAlwaysActive(int serie) => true;
        public bool IsLineMode() => false;
        public ExtendedLinePoint GetLineExtension(int column, bool forward) => null;
    }
}
