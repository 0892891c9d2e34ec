/*
 * A horizontal settings line made of a label bound to Placeholder, the control that a subclass
 * supplies through GetChildControl, and an arrow image when HasArrow is true. SetWidthRequest,
 * true by default, pins the control to 100 units at the end of the line; false lets it fill the
 * rest.
 */
using Xamarin.Forms;

namespace FoodJournal.Controls
{
    /// <summary>
    /// One settings line: the placeholder as a label, then the child control, then an optional
    /// arrow. With SetWidthRequest the control keeps a fixed width at the end of the line,
    /// otherwise it fills the rest.
    /// </summary>
    public abstract class ControlLine : ContentView
    {
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(ControlLine));

        private bool setWidthRequest = true;

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public virtual bool SetWidthRequest
        {
            get => setWidthRequest;
            set
            {
                setWidthRequest = value;
                UpdateWidth();
            }
        }

        public virtual bool HasArrow => false;

        /// <summary>
        /// GetChildControl is called here, in the constructor and in UpdateWidth, so it must return
        /// the same instance every time.
        /// </summary>
        public View ValidatingControl => GetChildControl();

        protected abstract View GetChildControl();

        protected ControlLine()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            var label = new Label
            {
                Style = (Style)Application.Current.Resources["CellLabelStyle"],
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            label.SetBinding(Label.TextProperty, new Binding(nameof(Placeholder), source: this));

            // This runs inside the base constructor, before the subclass constructor body.
            // Subclass field initializers have already run, so a control created in a field
            // initializer, as in EntryLine, is ready here.
            var line = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { label, GetChildControl() } };
            // HasArrow is read only once, at construction.
            if (HasArrow)
                line.Children.Add(new Image { Style = (Style)Application.Current.Resources["InlineRightArrowImage"] });
            Content = line;
            UpdateWidth();
        }

        private void UpdateWidth()
        {
            var control = GetChildControl();
            // -1 clears the width request, so the control returns to its natural width.
            control.WidthRequest = SetWidthRequest ? 100 : -1;
            control.HorizontalOptions = SetWidthRequest ? LayoutOptions.End : LayoutOptions.FillAndExpand;
        }
    }
}
