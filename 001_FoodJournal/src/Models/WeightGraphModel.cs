using System;
using System.Collections.Generic;
using System.Linq;
using FoodJournal.Controls.Graph;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Utils;
using FoodJournal.Helpers;

namespace FoodJournal.Models
{
    /// <summary>
    /// Weight line chart, one column per day with today at the right, in the user's weight unit,
    /// with the target weight as the goal line. Tapping a day edits its measurement.
    /// </summary>
    public class WeightGraphModel : BaseModel, IGraphDataSource
    {
        readonly Action<DateTime> editDate;
        readonly SortedDictionary<int, double> weights = new SortedDictionary<int, double>();
        readonly float factor;

        /// <summary>
        /// Measurements are read once; the page builds a new graph after every change.
        /// </summary>
        public WeightGraphModel(Action<DateTime> editDate)
        {
            this.editDate = editDate;
            factor = UserSettings.WeightUnit == WeightUnit.Pounds ? Conversion.PoundPerKG : 1;
            foreach (var m in Storage.AllWeightMeasurements().Where(m => !m.IsDeleted && m.Weight > 0))
                weights[(DateTime.Today - m.Date.Date).Days] = m.Weight * factor;
        }

        public int FixedColumnCount => 0;
        public int OnlySerie => -1;

        public string[] GetSeries() => new[] { UserSettings.WeightUnit.GetLocalizedText() };

        public GraphBarColumn GetColumn(int column)
        {
            if (column > Math.Max(weights.Keys.LastOrDefault(), Graph.MINCOLUMNS))
                return null;
            var date = DateTime.Today.AddDays(-column);
            weights.TryGetValue(column, out var weight);
            return new GraphBarColumn
            {
                text = date.Day.ToString(),
                shaded = date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday,
                barheight = new[] { weight }
            };
        }

        /// <summary>
        /// Keeps a margin of a tenth of the range (at least 1) around the weights.
        /// </summary>
        public void GetScale(ref double min, ref double max, double oldmin, double oldmax)
        {
            if (min > max)
            {
                min = 0;
                max = 100;
                return;
            }
            var margin = Math.Max((max - min) / 10, 1);
            min = Math.Max(0, min - margin);
            max += margin;
        }

        public string[] CustomYAxis(double ScaleMin, double ScaleDelta) => null;

        public void GetColors(List<GraphSeries> series)
        {
            series[0].color = StandardPropertyColor.GetColor(1);
        }

        public double? GetGoal() => UserSettings.TargetWeight > 0 ? UserSettings.TargetWeight * factor : (double?)null;

        public bool BarClicked(int column, int serie)
        {
            editDate(DateTime.Today.AddDays(-column));
            return true;
        }

        public bool LegendClicked(int serie) => false;
        public RenderParameters GetRenderParameters() => null;
        public bool IsSerieAlwaysActive(int serie) => true;
        public bool IsLineMode() => true;

        /// <summary>
        /// The nearest measurement outside the shown columns: a newer one (lower column) when
        /// forward, else an older one, so the line runs on past the edge.
        /// </summary>
        public ExtendedLinePoint GetLineExtension(int column, bool forward)
        {
            var found = forward ? weights.Where(w => w.Key < column).LastOrDefault() : weights.Where(w => w.Key > column).FirstOrDefault();
            return found.Value > 0 ? new ExtendedLinePoint { column = found.Key, value = found.Value } : null;
        }
    }
}
