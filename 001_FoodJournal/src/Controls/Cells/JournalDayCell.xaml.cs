/*
 * Renders the period breakdown of one journal day from a day model. Each time the binding context
 * becomes a day model, the cell rebuilds one vertical block per period: a header with the period's
 * total and an optional lock image, a progress bar, then the time, note, entries and a separator.
 * Tapping a period block or the day header sends a (date, period) tuple to the bindable
 * SelectJournalDayCommand. Progress bar segments come from
 * PeriodProgressBar.CalculateProgressSizes, fed with the totals of earlier periods so each bar
 * shows where that period sits within the day goal.
 */
using Xamarin.Forms;
using FoodJournal.MvvmHelpers;
using System;
using System.Windows.Input;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FoodJournal.Helpers;
using Text = FoodJournal.Resources.AppResources;

namespace FoodJournal.Controls.Cells
{
    public partial class JournalDayCell : ContentView
    {
        /// <summary>
        /// Two-way bindable command with a null default, so taps do nothing until a command is
        /// bound.
        /// </summary>
        public static readonly BindableProperty SelectJournalDayCommandProperty = BindableProperty.Create(nameof(SelectJournalDayCommand), typeof(ICommand), typeof(JournalDayCell), null, BindingMode.TwoWay);

        public ICommand SelectJournalDayCommand
        {
            get { return (ICommand)GetValue(SelectJournalDayCommandProperty); }
            set
            {
                // Equal values return early, so no SetValue and no extra change notification.
                if (object.Equals(SelectJournalDayCommand, value)) return;
                SetValue(SelectJournalDayCommandProperty, value);
                OnPropertyChanged(nameof(SelectJournalDayCommand));
            }
        }

        public JournalDayCell()
        {
            InitializeComponent();

            // In lock video mode, both lock icons declared in XAML switch to the "locked_ad"
            // image.
            if (StaticSettings.LockVideoMode)
            {
                lockicon1.Source = ImageFileExtension.GetOne("locked_ad");
                lockicon2.Source = ImageFileExtension.GetOne("locked_ad");
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Null or any other context type returns here and leaves the current blocks untouched.
            if (!(BindingContext is Models.JournalDayModel)) return;

            var day = (Models.JournalDayModel)BindingContext;
            // Period headers are bold only on iOS.
            var fontStyle = Device.RuntimePlatform == Device.iOS ? FontAttributes.Bold : FontAttributes.None;

            // This runs on every context change, so without clearing, blocks from the previous day
            // would pile up.
            PeriodsLayout.Children.Clear();

            var i = 0;
            // Nullable on purpose: if any period's TotalAmount is null, the sum becomes null and
            // stays null, so every later period falls back to the plain bar in AddProgressBar.
            float? runningTotal = 0f;
            foreach (var period in day.JournalDayPeriodModels)
            {
                var itemLayout = new StackLayout() { Orientation = StackOrientation.Vertical };

                {
                    var periodPanel = new StackLayout() { Orientation = StackOrientation.Horizontal };

                    periodPanel.Children.Add(new Label()
                    {
                        Text = period.PeriodText,
                        Style = (Style)Application.Current.Resources["LabelCellHeader"],
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        FontAttributes = fontStyle
                    });

                    periodPanel.Children.Add(new Label()
                    {
                        Text = period.TotalAmount.ToUIString(),
                        Style = (Style)Application.Current.Resources["LabelLink"],
                        HorizontalOptions = LayoutOptions.End
                    });

                    if (period.IsLocked)
                    {
                        periodPanel.Children.Add(new Image
                        {
                            Style = (Style)Application.Current.Resources["LockedImageStyleAd"],
                        });
                    }

                    itemLayout.Children.Add(periodPanel);

                }

                // The whole block is the tap target, and its date and period are fixed when the
                // block is built.
                itemLayout.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new SafeCommand<Tuple<DateTime, Period>>(OnPeriodStackPanelTapped),
                    CommandParameter = new Tuple<DateTime, Period>(day.Date,  period.Period)
                });

                // Called before this period's amount is added, so runningTotal covers only earlier
                // periods. With amounts 300 then 500, the second period receives 300 as its start.
                AddProgressBar(itemLayout, day.DayGoal, runningTotal, period.TotalAmount);

                // Adds this period's amount so the next period's bar starts where this one ends.
                runningTotal += period.TotalAmount;

                // Time
                if (period.Time != TimeSpan.Zero)
                    itemLayout.Children.Add(new Label()
                    {
                        Text = DateTime.Today.Add(period.Time).ToString("t"),
                        Style = (Style)Application.Current.Resources["LabelTiny"],
                        TextColor = Color.Black,
                        HorizontalOptions = LayoutOptions.Start
                    });

                // Note
                if (!string.IsNullOrEmpty(period.Note))
                    itemLayout.Children.Add(new Label
                    {
                        Text = period.Note,
                        Style = (Style)Application.Current.Resources["LabelCommon"],
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                    }
                    );

                // Each entry becomes a row with the caption on the left and the amount on the
                // right.
                foreach (var entry in period.Entries)
                {
                    var entryPanel = new StackLayout { Orientation = StackOrientation.Horizontal };

                    var entryLabel = new Label() { Style = (Style)Application.Current.Resources["LabelCommon"], LineBreakMode = LineBreakMode.TailTruncation, HorizontalOptions = LayoutOptions.StartAndExpand, Text = entry.Caption };
                    // The fixed 60 width keeps amounts in one right-aligned column across rows.
                    var entryAmountLabel = new Label() { Style = (Style)Application.Current.Resources["LabelLink"], HorizontalOptions = LayoutOptions.End, WidthRequest = 60, HorizontalTextAlignment = TextAlignment.End, Text = entry.Amount };

                    entryPanel.Children.Add(entryLabel);
                    entryPanel.Children.Add(entryAmountLabel);

                    itemLayout.Children.Add(entryPanel);
                }

                // If the item doesn't have any entry, then add a label saying it
                if (period.Entries.Count == 0)
                {
                    var tempLabel = new Label() { Style = (Style)Application.Current.Resources["LabelCommon"], TextColor = Color.Gray, Text = Text.EmptyEntryList };

                    itemLayout.Children.Add(tempLabel);

                }

                // If it's not the last element, add a separator
                i++;
                // i has already been incremented, so every block except the last gets a separator.
                // The negative horizontal margins stretch it past the cell padding.
                if (i < day.JournalDayPeriodModels.Count)
                    itemLayout.Children.Add(new BoxView() { Style = (Style)Application.Current.Resources["SeparatorBoxView"], Margin = new Thickness(-15, 5, -30, 5) });


                PeriodsLayout.Children.Add(itemLayout);
            }
        }

        /// <summary>
        /// Target of each block's SafeCommand; it forwards the tuple unchanged and does nothing if
        /// no command is bound.
        /// </summary>
        private void OnPeriodStackPanelTapped(Tuple<DateTime, Period> tuple)
        {
            if (SelectJournalDayCommand != null)
            {
                SelectJournalDayCommand.Execute(tuple);
            }
        }

        /// <summary>
        /// periodPanel here is the period's vertical item layout, so the bar sits under the header
        /// row.
        /// </summary>
        private void AddProgressBar(StackLayout periodPanel, float? dayGoal, float? runningTotal, float? periodAmount)
        {
            var resource = Application.Current.Resources;

            // Sizes are computed before the null check, so the calculation also receives null
            // arguments.
            var resizes = PeriodProgressBar.CalculateProgressSizes(dayGoal, runningTotal, periodAmount);

            // If any of goal, running total or amount is missing, a single plain box is drawn with
            // no coloured segment.
            if (!dayGoal.HasValue || !periodAmount.HasValue || !runningTotal.HasValue)
            {
                var labelProgress = new BoxView() { Style = (Style)resource["JournalProgressBox"] };
                periodPanel.Children.Add(labelProgress);

                return;
            }


            // Items 1 to 3 are star widths for the three segments; Item4 chooses the middle
            // segment's colour.
            var colOne = resizes.Item1;
            var colTwo = resizes.Item2;
            var colThree = resizes.Item3;
            var greater = resizes.Item4;

            var grid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, ColumnSpacing = 0 };

            // A column is added only for a positive width, so column indexes shift when earlier
            // segments are zero.
            if (colOne > 0) grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(colOne, GridUnitType.Star) });
            if (colTwo > 0) grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(colTwo, GridUnitType.Star) });
            if (colThree > 0) grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(colThree, GridUnitType.Star) });

            // Tracks the next free column, because skipped segments leave no column behind.
            var insertColumn = 0;

            if (colOne > 0)
            {
                // Added without a column index, so it lands in column 0, which is this segment's
                // column whenever colOne is positive.
                grid.Children.Add(new BoxView { Style = (Style)resource["JournalProgressBox"] });
                ++insertColumn;
            }


            if (colTwo > 0)
            {
                // The middle segment, which is this period's share, is red when Item4 is set and
                // uses the link colour otherwise.
                var color = greater ? (Color)resource["AlertRed"] : (Color)resource["DefaultLinkColor"];
                grid.Children.Add(new BoxView { Style = (Style)resource["JournalProgressBox"], BackgroundColor = color }, insertColumn++, 0);
            }

            if (colThree > 0)
                grid.Children.Add(new BoxView { Style = (Style)resource["JournalProgressBox"] }, insertColumn++, 0);

            // The grid goes into the item layout right after the header panel.
            periodPanel.Children.Add(grid);
        }

        private void JournalDayHeader_OnTapped(object sender, EventArgs e)
        {
            // Tapping the header always selects Breakfast for this day's date.
            var date = ((Models.JournalDayModel)BindingContext).Date;
            if (SelectJournalDayCommand != null)
            {
                SelectJournalDayCommand.Execute(new Tuple<DateTime, Period>(date, Period.Breakfast));
            }
        }
    }
}
