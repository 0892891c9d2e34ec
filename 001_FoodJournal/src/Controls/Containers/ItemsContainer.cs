/*
 * A vertical list that turns every item of ItemsSource into a view of CellType, optionally with a
 * separator after each one. Any change of ItemsSource, CellType or ShowSeparator, or a collection
 * change from an observable source, clears every child and builds them again. Cells that implement
 * IContainerCell forward their events: Removed runs RemoveCommand; the primary event runs
 * PrimaryActionCommand and then the AfterPrimaryAction hook that subclasses override; the
 * secondary event does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using FoodJournal.Interfaces;
using Xamarin.Forms;

namespace FoodJournal.Controls.Containers
{
    /// <summary>
    /// Stacks one cell of CellType per item of ItemsSource, each followed by a separator, and
    /// rebuilds when the items change. Cell events run RemoveCommand and PrimaryActionCommand.
    /// </summary>
    public class ItemsContainer : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsContainer),
            propertyChanged: OnItemsSourceChanged);
        public static readonly BindableProperty PrimaryActionCommandProperty = BindableProperty.Create(nameof(PrimaryActionCommand), typeof(ICommand), typeof(ItemsContainer));
        public static readonly BindableProperty RemoveCommandProperty = BindableProperty.Create(nameof(RemoveCommand), typeof(ICommand), typeof(ItemsContainer));
        public static readonly BindableProperty ShowSeparatorProperty = BindableProperty.Create(nameof(ShowSeparator), typeof(bool), typeof(ItemsContainer), true,
            propertyChanged: (bindable, oldValue, newValue) => ((ItemsContainer)bindable).Rebuild());

        /// <summary>
        /// Not bindable: subclasses set it in their constructors, and each assignment rebuilds the
        /// list.
        /// </summary>
        private Type cellType;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public ICommand PrimaryActionCommand
        {
            get => (ICommand)GetValue(PrimaryActionCommandProperty);
            set => SetValue(PrimaryActionCommandProperty, value);
        }

        public ICommand RemoveCommand
        {
            get => (ICommand)GetValue(RemoveCommandProperty);
            set => SetValue(RemoveCommandProperty, value);
        }

        public bool ShowSeparator
        {
            get => (bool)GetValue(ShowSeparatorProperty);
            set => SetValue(ShowSeparatorProperty, value);
        }

        public Type CellType
        {
            get => cellType;
            set
            {
                cellType = value;
                // In a subclass constructor ItemsSource is still null, so this rebuild only clears
                // the children.
                Rebuild();
            }
        }

        /// <summary>
        /// Left margin of the separators.
        /// </summary>
        public double Indent { get; set; }

        /// <summary>
        /// Holds the separator BoxViews as well as the cells.
        /// </summary>
        protected IList<View> Views => Children;

        public ItemsContainer()
        {
            Spacing = 0;
        }

        /// <summary>
        /// Separators are recognized by being BoxViews, so a CellType that derives from BoxView
        /// would be skipped here too.
        /// </summary>
        public IEnumerable<View> ChildCells() => Children.Where(v => !(v is BoxView));

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var container = (ItemsContainer)bindable;
            // Unhooking the old collection stops it from rebuilding a container that no longer
            // shows it.
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= container.ItemsSource_CollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += container.ItemsSource_CollectionChanged;
            container.Rebuild();
        }

        /// <summary>
        /// Every kind of collection change, even a single add, rebuilds all cells, so any state
        /// held inside a cell is lost.
        /// </summary>
        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        private void Rebuild()
        {
            // Clearing first means a null source or an unset cell type leaves the container empty.
            Children.Clear();
            if (ItemsSource == null || CellType == null)
                return;

            foreach (var item in ItemsSource)
            {
                // CellType needs a public parameterless constructor and must derive from View, or
                // creating or casting it throws.
                var view = (View)Activator.CreateInstance(CellType);
                view.BindingContext = item;
                if (view is IContainerCell cell)
                {
                    cell.Removed += ItemsContainer_Removed;
                    cell.PrimaryEventRaised += ItemsContainer_PrimaryEventRaised;
                    cell.SecondaryEventRaised += ItemsContainer_SecondaryEventRaised;
                }
                Children.Add(view);
                // A separator follows every cell, the last one included. Indent is read at rebuild
                // time, so a later change to it shows only after the next rebuild.
                if (ShowSeparator)
                    Children.Add(new BoxView { Style = (Style)Application.Current.Resources["SeparatorBoxView"], Margin = new Thickness(Indent, 0, 0, 0) });
                // Runs after the cell's separator has been added.
                OnViewAdded(view);
            }
        }

        /// <summary>
        /// Called for each cell made from an item, after it was added.
        /// </summary>
        protected virtual void OnViewAdded(View view)
        {
        }

        protected virtual void AfterPrimaryAction(object item)
        {
        }

        protected void ItemsContainer_Removed(object sender, object item)
        {
            // The container removes nothing itself; the command must change the source, and the
            // resulting collection change rebuilds the list.
            RemoveCommand?.Execute(item);
        }

        protected void ItemsContainer_PrimaryEventRaised(object sender, object item)
        {
            PrimaryActionCommand?.Execute(item);
            // The hook runs even with no command bound, which is how Options selects a row.
            AfterPrimaryAction(item);
        }

        /// <summary>
        /// No container binds a secondary action, so a secondary event only counts as handled.
        /// </summary>
        protected void ItemsContainer_SecondaryEventRaised(object sender, object item)
        {
        }
    }
}
