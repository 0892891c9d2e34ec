/*
 * Fills an FJPicker from whatever enum type SelectedValue holds, and keeps the picker's index and
 * SelectedValue in step both ways. The values list and the item texts are rebuilt only when the
 * enum type changes, so picker index i always names values[i]. Item texts use the localized name
 * and fall back to the enum name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FoodJournal.Helpers;
using Xamarin.Forms;

namespace FoodJournal.Controls
{
    /// <summary>
    /// ControlLine that picks one value of the bound enum. A value named None is not offered, so
    /// the picker has no selection while the value is None.
    /// </summary>
    public class EnumPickerLine : ControlLine
    {
        public static readonly BindableProperty SelectedValueProperty = BindableProperty.Create(nameof(SelectedValue), typeof(object), typeof(EnumPickerLine), null,
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((EnumPickerLine)bindable).OnSelectedValueChanged());

        private readonly FJPicker picker = new FJPicker();
        private List<object> values = new List<object>();

        public object SelectedValue
        {
            get => GetValue(SelectedValueProperty);
            set => SetValue(SelectedValueProperty, value);
        }

        public EnumPickerLine()
        {
            picker.SelectedIndexChanged += (sender, e) =>
            {
                // A negative index means no selection, for example while the value is None. It is
                // not written back, so None stays as it was.
                if (picker.SelectedIndex >= 0)
                    SelectedValue = values[picker.SelectedIndex];
            };
        }

        private void OnSelectedValueChanged()
        {
            if (SelectedValue is Enum value && values.FirstOrDefault()?.GetType() != value.GetType())
            {
                // Values are filtered by name. For example, an enum {None, Low, High} offers Low
                // at index 0 and High at index 1.
                values = Enum.GetValues(value.GetType()).Cast<object>().Where(v => v.ToString() != "None").ToList();
                picker.ItemsSource = values.Select(v => ((Enum)v).GetLocalizedText() ?? v.ToString()).ToList();
            }
            // A null or non-enum value gives -1, which clears the selection.
            picker.SelectedIndex = values.IndexOf(SelectedValue);
        }

        protected override View GetChildControl() => picker;
    }
}
