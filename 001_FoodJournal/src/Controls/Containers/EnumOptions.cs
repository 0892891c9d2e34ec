/*
 * Radio options built from an enum. Setting SelectedValue fills ItemsSource with that enum's
 * values, each wrapped with its localized text, and selects the matching row. A tap sets
 * SelectedItem, which marks only that row and writes its value back to SelectedValue.
 */
using System;
using System.Linq;
using FoodJournal.Helpers;
using FoodJournal.Models;
using Xamarin.Forms;

namespace FoodJournal.Controls.Containers
{
    /// <summary>
    /// Options over the values of the bound enum. The value named NullValue is not offered and
    /// counts as nothing selected.
    /// </summary>
    public class EnumOptions : Options
    {
        public static readonly BindableProperty SelectedValueProperty = BindableProperty.Create(nameof(SelectedValue), typeof(object), typeof(EnumOptions), null,
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((EnumOptions)bindable).OnSelectedValueChanged());

        public object SelectedValue
        {
            get => GetValue(SelectedValueProperty);
            set => SetValue(SelectedValueProperty, value);
        }

        public string NullValue { get; set; } = "None";

        private void OnSelectedValueChanged()
        {
            // The rows are rebuilt only when the new value's enum type differs from the first
            // row's, so another value of the same enum reuses them; a null value rebuilds nothing.
            if (SelectedValue is Enum value && ItemsSource?.Cast<SelectableItemModel<Enum>>().FirstOrDefault()?.Item.GetType() != value.GetType())
            {
                // Values are filtered by name against NullValue; a row shows the localized text,
                // or the value's name when that text is null.
                ItemsSource = Enum.GetValues(value.GetType()).Cast<Enum>().Where(v => v.ToString() != NullValue)
                    .Select(v => new SelectableItemModel<Enum>(v, v.GetLocalizedText() ?? v.ToString(), false)).ToList();
            }
            // A value with no row, such as the NullValue member itself, leaves SelectedItem null.
            SelectedItem = ItemsSource?.Cast<SelectableItemModel<Enum>>().FirstOrDefault(i => Equals(i.Item, SelectedValue));
        }

        protected override void OnSelectedItemChanged()
        {
            var selected = SelectedItem as SelectableItemModel<Enum>;
            foreach (var item in ItemsSource.Cast<SelectableItemModel<Enum>>())
                item.IsSelected = item == selected;
            // A null selection keeps the bound value. Writing SelectedValue re-enters
            // OnSelectedValueChanged, which finds the same row; SelectedItem does not change, so
            // the loop stops.
            if (selected != null)
                SelectedValue = selected.Item;
            base.OnSelectedItemChanged();
        }
    }
}
