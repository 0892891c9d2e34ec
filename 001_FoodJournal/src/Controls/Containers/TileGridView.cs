/*
 * A grid of tiles. Each item of ItemsSource gets a tile from ItemTemplate, bound to that item,
 * with a tap recognizer that sends the item to ItemTappedCommand. The column count is the width
 * divided by TileSize, at least one, and it is checked on each size change. A width change that
 * keeps the same count does nothing, while any change of the source or its collection rebuilds
 * every tile.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace FoodJournal.Controls.Containers
{
    /// <summary>
    /// Lays out one tile per item in rows of as many TileSize columns as the width holds.
    /// </summary>
    public class TileGridView : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(TileGridView),
            propertyChanged: OnItemsSourceChanged);
        public static readonly BindableProperty ItemTappedCommandProperty = BindableProperty.Create(nameof(ItemTappedCommand), typeof(ICommand), typeof(TileGridView));

        /// <summary>
        /// Column count from the last rebuild; OnSizeAllocated compares against it to skip needless
        /// rebuilds.
        /// </summary>
        private int columns;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public ICommand ItemTappedCommand
        {
            get => (ICommand)GetValue(ItemTappedCommandProperty);
            set => SetValue(ItemTappedCommandProperty, value);
        }

        public DataTemplate ItemTemplate { get; set; }

        /// <summary>
        /// Sets both the width threshold per column and the height of each row. Changing it does
        /// not rebuild by itself.
        /// </summary>
        public double TileSize { get; set; } = 100;

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var grid = (TileGridView)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= grid.ItemsSource_CollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += grid.ItemsSource_CollectionChanged;
            grid.Rebuild();
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Example: width 350 with TileSize 100 gives 3 columns; width 50 gives 0, which is
            // raised to 1.
            if (Math.Max(1, (int)(width / TileSize)) != columns)
                Rebuild();
        }

        private void Rebuild()
        {
            // Before a size is allocated Width is not positive, so one column is used until
            // layout.
            columns = Width > 0 ? Math.Max(1, (int)(Width / TileSize)) : 1;
            Children.Clear();
            ColumnDefinitions.Clear();
            RowDefinitions.Clear();
            for (int c = 0; c < columns; c++)
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            if (ItemsSource == null || ItemTemplate == null)
                return;

            int i = 0;
            foreach (var item in ItemsSource)
            {
                // A new row opens at each multiple of columns; with 3 columns, items 0, 3 and 6
                // open rows.
                if (i % columns == 0)
                    RowDefinitions.Add(new RowDefinition { Height = TileSize });
                var tile = (View)ItemTemplate.CreateContent();
                tile.BindingContext = item;
                var tap = new TapGestureRecognizer { CommandParameter = item };
                // A binding rather than a copied value, so a later change of ItemTappedCommand
                // reaches tiles that already exist.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(ItemTappedCommand), source: this));
                tile.GestureRecognizers.Add(tap);
                // Item i goes to column i % columns and row i / columns: with 3 columns, item 4
                // lands in column 1, row 1.
                Children.Add(tile, i % columns, i / columns);
                i++;
            }
        }
    }
}
