/*
 * A tappable row made of a label bound to Text and an arrow image bound to IsArrowVisible, both
 * bound with the cell itself as source. One tap recognizer covers the whole cell, and each tap
 * first runs Command and then raises ButtonTapped, so command and event listeners both fire.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace FoodJournal.Controls.Cells
{
    /// <summary>
    /// A link-style row with an optional arrow; a tap runs Command and raises ButtonTapped.
    /// </summary>
    public class ButtonCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ButtonCell));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ButtonCell));
        public static readonly BindableProperty IsArrowVisibleProperty = BindableProperty.Create(nameof(IsArrowVisible), typeof(bool), typeof(ButtonCell), true);

        public event EventHandler ButtonTapped;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public bool IsArrowVisible
        {
            get => (bool)GetValue(IsArrowVisibleProperty);
            set => SetValue(IsArrowVisibleProperty, value);
        }

        public ButtonCell()
        {
            // Both styles are looked up in the application resources, so Application.Current must
            // exist and hold these keys before any cell is built.
            var label = new Label { Style = (Style)Application.Current.Resources["LabelLink"], HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center };
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            var arrow = new Image { Style = (Style)Application.Current.Resources["InlineRightArrowImage"] };
            arrow.SetBinding(IsVisibleProperty, new Binding(nameof(IsArrowVisible), source: this));
            Children.Add(label);
            Children.Add(arrow);

            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                // Command always gets null rather than an item, and CanExecute is not checked
                // before Execute.
                Command?.Execute(null);
                ButtonTapped?.Invoke(this, EventArgs.Empty);
            };
            GestureRecognizers.Add(tap);
        }
    }
}
