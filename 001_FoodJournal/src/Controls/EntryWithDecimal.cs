using System.Globalization;
using Xamarin.Forms;

namespace FoodJournal.Controls
{
    /// <summary>
    /// A numeric entry bound through Value; text is read and written in the current culture.
    /// </summary>
    public class EntryWithDecimal : Entry
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(float?), typeof(EntryWithDecimal), null,
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((EntryWithDecimal)bindable).OnValueChanged());

        public float? Value
        {
            get => (float?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public EntryWithDecimal()
        {
            Keyboard = Keyboard.Numeric;
            // Empty text clears the value; text that does not parse leaves it as it was.
            TextChanged += (sender, e) =>
            {
                if (string.IsNullOrEmpty(Text))
                    Value = null;
                else if (float.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var value))
                    Value = value;
            };
        }

        private void OnValueChanged()
        {
            // Text that already reads as this value (e.g. "1." while typing) is left alone.
            float.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var current);
            if (string.IsNullOrEmpty(Text) ? Value != null : current != Value)
                Text = Value?.ToString(CultureInfo.CurrentCulture);
        }
    }
}
