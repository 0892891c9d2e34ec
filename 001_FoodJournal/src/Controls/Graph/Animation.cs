/*
 * Blends two bar-graph snapshots over time. s0 is the state moved from and s1 the target, and
 * CurrentState mixes them by the elapsed share of duration into sn, one instance reused on every
 * call. MoveTo makes the previous target the new start. GraphData.Load fills a snapshot from an
 * IGraphDataSource: first columns until their widths cover the count, then the scale, y-axis
 * labels, active series and colors.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
namespace FoodJournal.Controls.Graph {
	public class Animation {
		public DateTime start;
		public TimeSpan duration;
		public GraphData s0;
		public GraphData s1;
		public GraphData sn;

		public bool IsDone;

		/// <summary>
		/// Starting from an empty GraphData that shares only the series has three effects: bars
		/// grow from zero height, the scale is not blended because ScaleDelta is 0, and the goal
		/// stays null through lifted nullable arithmetic.
		/// </summary>
		public Animation(TimeSpan duration, GraphData StartingState) {
			s1 = new GraphData();
			s1.series = StartingState.series;
			MoveTo(duration, StartingState);
		}

		public void MoveTo(TimeSpan duration, GraphData state) {
			s0 = s1;
			start = DateTime.Now;
			this.duration  = duration;
			s1 = state;
		}

		public GraphData CurrentState() {
			var spent = DateTime.Now - start;
			var t = spent.TotalMilliseconds/duration.TotalMilliseconds;
			// Past the duration the target itself is returned. For example, 300 ms spent of a 600
			// ms duration gives t = 0.5.
			IsDone = t >= 1;
			if (IsDone) return s1;
			if (s0.series.Count != s1.series.Count) throw new Exception("Animating series is not supported");
			if (sn == null) sn = new GraphData();
			sn.series = s1.series;
			sn.yaxis = s1.yaxis;
			sn.lineMode = s1.lineMode;
			if (sn.columns == null) sn.columns = new List<GraphBarColumn>();
			var barcount = s1.columns.Count;
			for (int i=0; i<barcount; i++) {
				var bar0 = (s0.columns != null && s0.columns.Count>i)?s0.columns[i]:null;
				var bar1 = (s1.columns != null && s1.columns.Count > i)?s1.columns[i]:null;
				// sn.columns is reused across calls and only grows here.
				if (sn.columns.Count<=i) {
					sn.columns.Add(new GraphBarColumn() { barheight = new double[sn.series.Count]});
				}
				var barn = sn.columns[i];

				// Calculate column local translation
				var ct = t * 1.5;
				// Staggers the columns: column i starts once 1.5t passes 0.5 - i*0.5/barcount, all
				// columns reach 1 by t = 1, and then the ease-out 1-(1-ct)² applies. With 4
				// columns at t = 0.5, column 0 gets 0.25, eased to 0.4375, and column 3 gets
				// 0.625, eased to about 0.86.
				ct = ct - 0.5 + i*0.5/barcount;
				if (ct<0) ct = 0;
				if (ct>1) ct = 1;
				ct = 1-(1-ct)*(1-ct);
			

				// interpolate the stack
				for (int si=0; si<sn.series.Count; si++) {
					var height0 = 0.0;
					// Missing bars or entries count as 0, so bars rise from or fall to the
					// baseline.
					if (bar0 != null && bar0.barheight != null && bar0.barheight.Length>si)
						height0 = bar0.barheight[si];

					var height1 = 0.0;
					if (bar1 != null && bar1.barheight != null && bar1.barheight.Length > si)
						height1 = bar1.barheight[si];

					barn.barheight[si] = height0 + (height1 - height0)*ct;
				}
				barn.shaded = bar1.shaded;
				barn.text = bar1.text;
				// Width uses the whole-graph eased t, not the staggered value, and a column with
				// no start counterpart takes its target width at once.
				ct = 1 - (1 - t) * (1 - t);
				barn.width = bar1.width;
				if (bar0 != null) {
					barn.width = bar0.width + (bar1.width - bar0.width) * ct;
				}
			}
			// Columns left from an earlier, wider target are dropped.
			if (sn.columns.Count > barcount) sn.columns.RemoveRange(barcount, sn.columns.Count - barcount);
			// Goal, origins and scale share one ease-out, so at t = 0.5 they are 75% of the way
			// there.
			t = 1-(1-t)*(1-t);
			sn.goal = s0.goal + (s1.goal - s0.goal) * t;
			sn.ScaleMin = s1.ScaleMin;
			sn.ScaleDelta = s1.ScaleDelta;
			// Origins blend only when both states have one; otherwise sn keeps any earlier origin.
			if (s0.origin1 != null && s1.origin1!=null) {
				sn.origin1 = new ExtendedLinePoint() {
					column = s0.origin1.column,
					value = s0.origin1.value + (s1.origin1.value - s0.origin1.value)*t,
					isvirtual = s0.origin1.isvirtual
				};
			}
			if (s0.origin2 != null && s1.origin2 != null) {
				sn.origin2 = new ExtendedLinePoint() {
					column = s0.origin2.column,
					value = s0.origin2.value + (s1.origin2.value - s0.origin2.value) * t,
					isvirtual = s0.origin2.isvirtual
				};
			}
			// Without a positive start scale, the target scale set above is used directly.
			if (s0.ScaleDelta>0) {
				sn.ScaleMin = s0.ScaleMin + (s1.ScaleMin - s0.ScaleMin) * t;
				sn.ScaleDelta = s0.ScaleDelta + (s1.ScaleDelta - s0.ScaleDelta) * t;
			}
			return sn;
		}
	}

	public class GraphBarColumn {
		public string text;
		public bool shaded;

		public double[] barheight;
		public double totalheight() {
			double total = 0;
			if (barheight != null) {
				for (int i = 0; i < barheight.Length; i++) {
					// Only positive parts count, so heights {3, -2, 1} total 4.
					total += Math.Max(0, barheight[i]);
				}
			}
			return total;
		}
		public double width = 1;
	}
	public class GraphSeries {
		public Color color;
		public string Legend;
		public bool Active;
	}
	public class ExtendedLinePoint {
		public int column;
		public double value;
		public bool isvirtual;
	}
	public class GraphData {
		public double ScaleMin = -1;
		public double ScaleDelta;
		public string[] yaxis;
		public List<GraphBarColumn> columns;
		public double? goal;
		public List<GraphSeries> series;
		public bool lineMode;
		public ExtendedLinePoint origin1;
		public ExtendedLinePoint origin2;

		public double SingleSeriesValueHeight(double value) {
			return (value - ScaleMin)/ScaleDelta;
		}

		public void Load(IGraphDataSource data, int columnCount, int firstColumn) {
			if (series == null) {
				series = new List<GraphSeries>();
				foreach (var s in data.GetSeries()) {
					series.Add(new GraphSeries() { Legend = s });
				}
			}

			this.lineMode = data.IsLineMode();

			if (this.lineMode) {
				this.origin1 = data.GetLineExtension(firstColumn, true);
			}

			columns = new List<GraphBarColumn>();
			GraphBarColumn col = null;
			// bar graph
			for (var barleft = (double)columnCount; barleft > 0;) {
				col = data.GetColumn(firstColumn++);
				if (col == null) barleft = 0;
				else {
					barleft -= col.width;
					columns.Add(col);
				}
			}
			if (this.lineMode) this.origin2 = data.GetLineExtension(firstColumn - 1, false);
			// determine min/max
			double eMinValue = double.MaxValue;
			double eMaxValue = double.MinValue;
			foreach (var c in this.columns) if (c.width > 0) {
					double x = c.totalheight();
					// Zero totals are left out of the minimum but still count for the maximum.
					if (x != 0 && eMinValue > x) eMinValue = x;
					if (eMaxValue < x) eMaxValue = x;
				}
			goal = data.GetGoal();
			if (goal != null) {
				if (eMinValue > goal) eMinValue = goal.Value;
				if (eMaxValue < goal) eMaxValue = goal.Value;
			}
					data.GetScale(ref eMinValue, ref eMaxValue, ScaleMin, ScaleMin+ScaleDelta);
				ScaleMin = eMinValue;
				ScaleDelta = eMaxValue - eMinValue;
				yaxis = data.CustomYAxis(ScaleMin, ScaleDelta);
				// Fallback labels run top to bottom in quarters, so a scale from 0 to 2000 gives
				// 2,000, 1,500, 1,000, 500, 0.
				if (yaxis == null)
					yaxis = new string[] {
						string.Format("{0:#,##0.#}", ScaleMin+ScaleDelta),
						string.Format("{0:#,##0.#}", ScaleMin+ScaleDelta*0.75),
						string.Format("{0:#,##0.#}", ScaleMin+ScaleDelta*0.5),
						string.Format("{0:#,##0.#}", ScaleMin+ScaleDelta*0.25),
						string.Format("{0:#,##0.#}", ScaleMin) };
				var onlyserie = data.OnlySerie;
					for (int i=0; i<series.Count; i++) {
						if (onlyserie == -1 || i == onlyserie) {
							series[i].Active = data.IsSerieAlwaysActive(i);
							if (!series[i].Active) {
								foreach (var c in this.columns)
									if (c.barheight != null && c.barheight[i] != 0) {
										series[i].Active = true;
										break;
									}
							}
						}
					}
					data.GetColors(series);
		}
	}
}
