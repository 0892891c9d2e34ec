/*
 * Exposes a nullable float Value and binds it two ways to an inner EntryWithDecimal, so a binding
 * on this line and the number typed in the entry stay in step.
 */
using Xamarin.Forms;

namespace FoodJournal.Controls
{
    /// <summary>
    /// ControlLine that combines label and decimal entry.
    /// </summary>
    public class EntryWithDecimalLine : ControlLine
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(float?), typeof(EntryWithDecimalLine), null, BindingMode.TwoWay);

        private readonly EntryWithDecimal entry = new EntryWithDecimal();

        public float? Value
        {
            get => (float?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public EntryWithDecimalLine()
        {
            // This line is the binding source: setting Value updates the entry, and text the entry
            // parses writes back here.
            entry.SetBinding(EntryWithDecimal.ValueProperty, new Binding(nameof(Value), BindingMode.TwoWay, source: this));
        }

        protected override View GetChildControl() => entry;
    }
}
