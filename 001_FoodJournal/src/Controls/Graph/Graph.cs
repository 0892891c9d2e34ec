/*
 * Renders a scrollable column or line chart for a Xamarin.Forms page from an IGraphDataSource,
 * drawing through whatever IGraphDrawer the caller passes to Draw. Data or parameter changes raise
 * RedrawNeeded, whose handler is expected to call Draw. Draw lays out the legend, y-axis, x labels
 * and plot area, then paints shading, the goal line and either stacked bars or a single-series
 * line. Draw creates the animation on its first run, so Refresh does nothing until Draw has run
 * once. Each Draw also caches the plot rectangle, column width, scroll offset and column count,
 * which Tapped uses to map a touch back to a data column.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FoodJournal.Controls.Graph
{
    public class Graph : View
    {
        #region Public Constants

        /// <summary>
        /// Column width is capped at the drawable width divided by this value, so at least this
        /// many columns fit across the view.
        /// </summary>
        public const int MINCOLUMNS = 9;
        /// <summary>
        /// Used both for the first animation and for every retarget in Refresh.
        /// </summary>
        public const int ANIMATIONMS = 500;

        #endregion

        #region Public BindableProperties

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Graph), 12.0);

        /// <summary>
        /// Two-way binding; any change goes through DataChanged, which adopts the new source's
        /// render parameters and starts a refresh.
        /// </summary>
        public static readonly BindableProperty DataProperty =
            BindableProperty.Create(nameof(Data), typeof(IGraphDataSource), typeof(Graph), null, BindingMode.TwoWay, null, propertyChanged: DataChanged);

        #endregion

        #region Public BindableProperty Accessors

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set
            {
                // Equal values return early, so re-setting the same size raises no extra change
                // notification.
                if (FontSize == value)
                    return;

                SetValue(FontSizeProperty, value);
                OnPropertyChanged(nameof(FontSize));
            }
        }

        /// <summary>
        /// The Data displayed
        /// </summary>
        public IGraphDataSource Data
        {
            get => (IGraphDataSource)GetValue(DataProperty);
            set
            {
                // Unchanged sources are ignored, so binding the same object again causes no
                // refresh.
                if (Equals(Data, value))
                    return;

                SetValue(DataProperty, value);
                OnPropertyChanged(nameof(Data));
            }
        }

        public static void DataChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Null or non-IGraphDataSource values return here, so clearing Data neither resets
            // parameters nor refreshes the graph.
            if (!(newValue is IGraphDataSource g))
                return;

            // When the source supplies its own parameters, they replace the current set, and the
            // Parameters setter moves the change subscription over to them.
            var p = g.GetRenderParameters();

            if (p != null)
            {
                ((Graph)bindable).Parameters = p;
            }

            ((Graph)bindable).Refresh();
        }

        #endregion

        #region Public Events

        public event EventHandler RedrawNeeded;

        #endregion

        #region Private Variables

        /// <summary>
        /// Stays null until the first Draw; holds the start state s1 and yields the interpolated
        /// state that is drawn.
        /// </summary>
        private Animation currentAnimation = null;
        private RenderParameters renderParameters;
        private Rect legendrect;
        private List<GraphSeries> activeSeries;
        /// <summary>
        /// The fields from here down are snapshots of the last Draw, read by Tapped and Refresh.
        /// </summary>
        private Rect LastPlotRect;
        private int LastColumnWidth;
        private int LastColumnCount;
        private int LastDays;
        private int LastDelta;

        #endregion

        #region Public Properties

        public RenderParameters Parameters
        {
            get => renderParameters;
            set
            {
                // The subscription is moved from the old instance to the new one, so only the
                // current parameters can trigger redraws.
                if (Equals(renderParameters, value))
                    return;

                if (renderParameters != null)
                    renderParameters.ParametersChanged -= Parameters_ParametersChanged;

                renderParameters = value;
                OnPropertyChanged(nameof(Parameters));

                if (renderParameters != null)
                    renderParameters.ParametersChanged += Parameters_ParametersChanged;
            }
        }

        private void Parameters_ParametersChanged(object sender, EventArgs e)
        {
            Redraw();
        }

        #endregion

        #region Public Functionality

        public Graph()
        {
            // Draw dereferences renderParameters without a null check, so the constructor always
            // starts with a default set.
            Parameters = new RenderParameters();
        }

        public void Refresh()
        {
            // Loads fresh data with the last drawn column count and day offset, animates toward it
            // over ANIMATIONMS, then asks for a redraw to start the motion.
            if (currentAnimation != null)
            {
                var g = new GraphData();
                g.Load(Data, LastColumnCount, LastDays);
                currentAnimation.MoveTo(new TimeSpan(0, 0, 0, 0, ANIMATIONMS), g);
                Redraw();
            }
        }

        /// <summary>
        /// Redraw the entire Graph
        /// </summary>
        public async void Redraw()
        {
            // The short delay lets the current call return before handlers run; any exception
            // thrown by a handler is swallowed.
            await Task.Delay(25);
            try
            {
                RedrawNeeded?.Invoke(this, new EventArgs());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Draw the entire graph
        /// </summary>
        public void Draw(IGraphDrawer d)
        {
            try
            {
                // Views narrower than 100 units draw nothing.
                if (d.GetBounds().w < 100)
                    return;

                renderParameters.BeforeDraw();

                GraphData g = null;

                int delta = 0;
                int days = 0;
                IGraphDataSource dataSource = Data;

                int m = d.middlemargin;

                // Example: margin m = 10 and width 360 give min(50, 40) = 40 per column, then 360
                // / 40 + 1 = 10 columns; the extra column fills the partial gap that scrolling
                // exposes.
                int columnWidth = Math.Min(m * 5, d.GetBounds().w / MINCOLUMNS);

                var columnCount = d.GetBounds().w / columnWidth + 1;

                var fixedCount = dataSource.FixedColumnCount;
                // A fixed count replaces the computed count; the column width is recomputed from
                // the plot width once the layout is known.
                if (fixedCount > 0)
                    columnCount = fixedCount;

                // Splits the scroll offset into whole columns (days) and a pixel remainder
                // (delta). Example: translation 130 with width 40 gives days 3 and delta 10. A
                // negative translation yields days 0 and delta 0.
                var translation = (int)renderParameters.Translation;
                days = translation / columnWidth;
                if (days < 0)
                    days = 0;

                if (translation > 0)
                    delta = translation % columnWidth;

                if (currentAnimation == null)
                {
                    // On the first draw, the animation starts and ends at the loaded data, so
                    // nothing moves yet.
                    GraphData gg = new GraphData();
                    gg.Load(dataSource, columnCount, days);
                    LastDays = days;
                    currentAnimation = new Animation(new TimeSpan(0, 0, 0, 0, ANIMATIONMS), gg);
                }

                // The start state is reloaded whenever the view has scrolled to another day offset
                // or needs more columns than it holds, for example after the view is widened.
                if (LastDays != days || currentAnimation.s1.columns.Count < columnCount)
                {
                    //This looks weird, but calling Load on s1 is intentional
                    currentAnimation.s1.Load(dataSource, columnCount, days);
                    LastDays = days;
                }

                g = currentAnimation.CurrentState();

                var grayPlot = Color.FromRgb(230, 230, 230);
                var gray = Color.FromRgb(200, 200, 200);
                var blue = Color.FromRgb(200, 200, 255);

                var xaxis = new string[g.columns.Count];
                for (int i = 0; i < g.columns.Count; i++)
                {
                    xaxis[i] = g.columns[i].text;
                }

                activeSeries = g.series.FindAll(s => s.Active);
                var legend = new string[activeSeries.Count];
                for (int i = 0; i < activeSeries.Count; i++)
                {
                    legend[i] = activeSeries[i].Legend;
                }

                // The text measurements size the layout: y-label width sets the left gutter,
                // x-label height sets the label strip, and legend height sets the bottom strip.
                var ytextbounds = d.GetTextBounds(g.yaxis, out var ytextbounding);
                var xtextbounds = d.GetTextBounds(xaxis, out var xtextbounding);
                var leytextbounds = d.GetTextBounds(legend, out var leytextbounding);
                var barHeight = xtextbounding.Height();

                // This rectangle is the legend strip along the bottom edge, despite its name.
                var left = new Rect(ytextbounding.Width() + m, d.GetBounds().Height() - leytextbounding.Height(), d.GetBounds().Width() - m, d.GetBounds().Height() - m);
                legendrect = left;

                // The plot area starts right of the y labels and ends above the x-label strip,
                // leaving one and a half margins of spacing.
                var middle = new Rect(
                    ytextbounding.Width() + m,
                    ytextbounding.Height(),
                    d.GetBounds().Width() - m,
                    legendrect.Top - barHeight - ((int)(m * 1.5)) - ytextbounding.Height() / 2);

                var yaxis = new Rect(0, 0, ytextbounding.Width(), middle.Height() + leytextbounding.Height());
                // The x labels are drawn along the bottom of this strip, between the plot and the
                // legend.
                var bar = new Rect(middle.Left, middle.Bottom + m, middle.Right, legendrect.Top - ((int)(m * 1.5)));

                if (fixedCount > 0)
                    columnWidth = middle.w / fixedCount;

                LastPlotRect = middle;
                LastColumnWidth = columnWidth;
                LastColumnCount = columnCount;
                LastDelta = delta;

                // Labels are drawn only on every mod-th column so that wide text does not overlap.
                // Example: label width 90, m 10, column 40 gives ceil(80 / 40) = 2, so every
                // second column is labelled. Adding days keeps each label on its own column while
                // scrolling.
                var mod = (int)Math.Ceiling((double)(xtextbounding.Width() - (m)) / (double)columnWidth);
                var hStep = 0;
                var hStepCount = 0;

                if (!g.lineMode)
                {
                    var rectSide = m;
                    // Legend entries appear only in bar mode. Each entry takes a swatch, two
                    // margins and its text width, and the whole row is shifted right by half the
                    // leftover space to center it.
                    var total = (rectSide + m * 2) * legend.Length;
                    for (int i = 0; i < legend.Length; i++)
                    {
                        total += leytextbounds[i].Right;
                    }
                    legendrect.x += (legendrect.Width() - total) / 2;
                    foreach (var ser in activeSeries)
                    {
                        var color = ser.color;
                        var x = legendrect.Left + hStep;
                        var y = legendrect.Top + legendrect.Height() / 2;
                        d.FillRect(x, y - (int)(rectSide / 2.5), x + rectSide, y + (int)(rectSide / 1.5), color);
                        d.DrawText(ser.Legend, x + rectSide + m / 2, y + (int)(rectSide / 1.5));
                        hStep += rectSide + m * 2 + leytextbounds[hStepCount++].Right;
                    }
                }

                for (int i = 0; i < g.yaxis.Length; i++)
                {
                    // Labels are spaced evenly, with index 0 at the top; a grid line is drawn for
                    // each row except the last, which lies on the x axis.
                    var y = middle.Top + middle.Height() * i / (g.yaxis.Length - 1);
                    d.DrawText(g.yaxis[i], yaxis.Right - ytextbounds[i].Width(), y + ytextbounds[i].Height() / 2);
                    d.DrawLine(yaxis.Right + m / 2, y, middle.Left, y);

                    if (i != g.yaxis.Length - 1)
                        d.DrawLine(middle.Left, y, middle.Right, y, gray);
                }

                // Columns are laid out right to left; x is a column's right edge, and the first
                // column starts delta units past the plot's right edge.
                hStep = -delta;

                var n = 0;
                foreach (var col in g.columns)
                {
                    var x = middle.Right - hStep;
                    var w = (int)(columnWidth * col.width);
                    // Columns whose scaled width is 1 or less take no space; while animating, the
                    // width factor lets columns shrink away.
                    if (w > 1)
                    {
                        if (col.text != null)
                        {
                            // A label is drawn only when the column center lies right of the
                            // plot's left edge, which keeps labels out of the y-axis gutter.
                            if (x - w / 2 > middle.x)
                            {
                                if (mod == 0 || (n + days) % mod == 0)
                                {
                                    d.DrawText(col.text, x - (w + xtextbounds[n].Width()) / 2, bar.Bottom);
                                }
                            }
                        }

                        if (x >= middle.x && x <= middle.Right)
                            d.DrawLine(x, middle.Bottom, x, middle.Bottom + m / 2);

                        hStep += w;
                    }
                    n++;
                }

                // Clipping hides the partial columns that scrolling pushes past either edge.
                d.StartClip(middle);

                hStep = -delta;

                n = 0;
                foreach (var col in g.columns)
                {
                    var x = middle.Right - hStep;
                    var w = (int)(columnWidth * col.width);

                    if (w > 1)
                    {
                        if (col.shaded)
                        {
                            d.FillRect(x - w, middle.Top, x, middle.Bottom, grayPlot);
                        }

                        hStep += w;
                    }

                    n++;
                }

                // The goal line extends one column beyond the left edge and delta beyond the right
                // edge, so scrolling never reveals its ends.
                if (g.goal.HasValue)
                {
                    var h = (int)(middle.Bottom - middle.Height() * g.SingleSeriesValueHeight(g.goal.Value));
                    d.DrawDashedLine(middle.Left + delta - columnWidth, h, middle.Right + delta, h, blue);
                }

                // Line mode plots series 0 only; index j stays 0 throughout.
                if (g.lineMode)
                {
                    hStep = -delta;
                    var x = 0;
                    var y = 0;

                    var px = 0;
                    var py = 0;

                    var first = false;
                    if (g.origin1 != null)
                    {
                        // origin1 is a point outside the visible columns, placed (days - column -
                        // 0.5) column widths right of the shifted right edge, so the line enters
                        // from off-screen. A virtual origin makes the first segment dashed.
                        int w = (int)(columnWidth * (days - g.origin1.column - 0.5));
                        px = middle.Right - hStep + w;
                        var d2 = middle.Height() * g.SingleSeriesValueHeight(g.origin1.value);
                        py = (int)(middle.Bottom - d2);
                        first = g.origin1.isvirtual;
                    }

                    foreach (var col in g.columns)
                    {
                        var w = (int)(columnWidth * col.width);
                        // Points sit at column centers.
                        x = middle.Right - hStep - w / 2;
                        if (w > 1)
                        {
                            hStep += w;
                            var j = 0;
                            if (col.barheight != null && g.series[j].Active)
                            {
                                // Values of zero or below draw no point, and px, py keep the last
                                // real point, so the line bridges the gap.
                                if (col.barheight[j] > 0)
                                {
                                    var d2 = middle.Height() * g.SingleSeriesValueHeight(col.barheight[j]);
                                    y = (int)(middle.Bottom - d2);

                                    // py is still 0 until a point has been drawn, so the first
                                    // point gets a dashed line out to the right edge instead of a
                                    // segment; a virtual origin point gets a dashed segment.
                                    if (py <= 0 || first)
                                    {
                                        d.DrawDashedLine(x, y, py <= 0 ? middle.Right : px, py <= 0 ? y : py, g.series[j].color);
                                        first = false;
                                    }
                                    else
                                    {
                                        d.DrawLine(x, y, px, py, g.series[j].color);
                                    }

                                    px = x;
                                    py = y;
                                }
                            }
                        }
                    }

                    // Without origin2, a dashed line runs from the left edge to the last point at
                    // its height. With origin2, a segment runs to that point, which lies (column -
                    // days + 0.5) column widths left of the shifted right edge.
                    if (g.origin2 == null)
                    {
                        x = middle.Left;
                        y = py;
                        d.DrawDashedLine(x, y, px, py, g.series[0].color);
                    }
                    else
                    {
                        int w = (int)(columnWidth * (g.origin2.column - days + 0.5));
                        x = middle.Right + delta - w;
                        var d2 = middle.Height() * g.SingleSeriesValueHeight(g.origin2.value);
                        y = (int)(middle.Bottom - d2);
                        if (first)
                            d.DrawDashedLine(px, py, x, y, g.series[0].color);
                        else
                            d.DrawLine(x, y, px, py, g.series[0].color);
                    }

                    // Dots are drawn in a second pass so they sit on top of the line segments.
                    hStep = -delta;
                    foreach (var col in g.columns)
                    {
                        var w = (int)(columnWidth * col.width);
                        x = middle.Right - hStep - w / 2;
                        if (w > 1)
                        {
                            hStep += w;
                            var j = 0;
                            if (col.barheight != null && g.series[j].Active && col.barheight[j] > 0)
                            {
                                var d2 = middle.Height() * g.SingleSeriesValueHeight(col.barheight[j]);
                                y = (int)(middle.Bottom - d2);
                                d.FillCircle(x, y, m / 2, g.series[j].color);
                            }
                        }
                    }
                }
                else
                {
                    hStep = -delta;
                    n = 0;
                    foreach (var col in g.columns)
                    {
                        var x = middle.Right - hStep;
                        var w = (int)(columnWidth * col.width);

                        if (w > 1)
                        {
                            if (col.barheight != null)
                            {
                                // Bars are half a column wide and centered in the column; active
                                // series stack upward from the plot bottom in series order.
                                var l = (int)(w * 0.5);

                                var y = (double)middle.Bottom;

                                for (int k = 0; k < g.series.Count; k++)
                                {
                                    if (g.series[k].Active)
                                    {
                                        // Height is the plot height scaled by value over
                                        // ScaleDelta; for example, a value of 50 on a ScaleDelta
                                        // of 200 fills a quarter of the plot.
                                        double d2 = middle.Height() * col.barheight[k] / g.ScaleDelta;

                                        if (d2 > 0)
                                        {
                                            d.FillRect(x - (w + l) / 2, (int)(y - d2), x - (w - l) / 2, (int)y, g.series[k].color);
                                            y -= d2;
                                        }

                                        // A negative value is drawn downward from the current
                                        // stack position, at half the bar width, and moves that
                                        // position down.
                                        if (d2 < 0)
                                        {
                                            d.FillRect(x - (w + l / 2) / 2, (int)y, x - (w - l / 2) / 2, (int)(y - d2), g.series[k].color);
                                            y -= d2;
                                        }
                                    }
                                }
                            }
                            hStep += w;
                        }

                        n++;
                    }
                }

                d.EndClip();

                // The axes are drawn after clipping ends, so scrolled content never covers them.
                d.DrawLine(middle.Left, middle.Top, middle.Left, middle.Bottom);
                d.DrawLine(middle.Left, middle.Bottom, middle.Right, middle.Bottom);

                // While the animation runs, each frame schedules the next one.
                if (currentAnimation != null && !currentAnimation.IsDone)
                    Redraw();

                if (renderParameters.InvalidateNeeded())
                    Redraw();

            }
            catch (Exception ex)
            {
                // Drawing errors are logged instead of thrown, so a bad frame does not crash the
                // page.
                FoodJournal.Framework.Logging.Logger.Warning(ex, "Draw");
            }
        }

        /// <summary>
        /// User Tapped on pos(x,y)
        /// </summary>
        /// <param name="x">X.</param>
        /// <param name="y">The y coordinate.</param>
        public void Tapped(int x, int y)
        {
            try
            {
                // Taps on or outside the border of the last plot area are ignored.
                if (x <= LastPlotRect.Left || x >= LastPlotRect.Right || y >= LastPlotRect.Bottom || y <= LastPlotRect.Top)
                    return;

                // The distance from the shifted right edge, divided by column width, counts
                // columns from the right; adding days gives the data index. Example: Right 400,
                // delta 10, tap x 325 gives 85 / 40 = 2, then 2 + 3 = 5.
                int w = LastPlotRect.Right + LastDelta - x;
                int d = w / LastColumnWidth + LastDays;

                // The second argument is always 0, and any exception from the source is swallowed.
                Data.BarClicked(d, 0);
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
