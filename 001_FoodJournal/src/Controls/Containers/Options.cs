/*
 * Radio list of LeftOptionCell rows. A row's primary event sets SelectedItem to that row's item,
 * and any change of SelectedItem, whether from a tap or a binding, raises SelectedItemChanged
 * through the overridable OnSelectedItemChanged.
 */
using System;
using FoodJournal.Controls.Cells;
using Xamarin.Forms;

namespace FoodJournal.Controls.Containers
{
    /// <summary>
    /// Radio rows: tapping a row makes its item the SelectedItem.
    /// </summary>
    public class Options : ItemsContainer
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Options), null,
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((Options)bindable).OnSelectedItemChanged());

        public event EventHandler SelectedItemChanged;

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public Options()
        {
            CellType = typeof(LeftOptionCell);
        }

        protected override void AfterPrimaryAction(object item)
        {
            // Tapping the row that is already selected sets an equal value, so no change callback
            // or event follows.
            SelectedItem = item;
        }

        protected virtual void OnSelectedItemChanged()
        {
            SelectedItemChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
