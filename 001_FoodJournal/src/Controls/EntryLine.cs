/*
 * A settings line whose control is an entry. Text binds both ways to the entry's text, while
 * Keyboard and MaxLength are passed straight to the entry instead of being bindable.
 */
using Xamarin.Forms;

namespace FoodJournal.Controls
{
    /// <summary>
    /// ControlLine that combines label and text entry.
    /// </summary>
    public class EntryLine : ControlLine
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(EntryLine), null, BindingMode.TwoWay);

        /// <summary>
        /// Created by a field initializer, which runs before ControlLine's constructor calls
        /// GetChildControl, so the entry exists by then.
        /// </summary>
        private readonly FJEntry entry = new FJEntry();

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Keyboard Keyboard
        {
            get => entry.Keyboard;
            set => entry.Keyboard = value;
        }

        public int MaxLength
        {
            get => entry.MaxLength;
            set => entry.MaxLength = value;
        }

        public EntryLine()
        {
            // The source is this line, so a two-way binding on Text reaches the entry and carries
            // typed text back out.
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
        }

        protected override View GetChildControl() => entry;
    }
}
