/*
 * A Label styled with the app-wide LabelLink resource that passes taps to its bindable Command.
 * The recognizer's Command is bound to this label's Command, so a command set or bound later still
 * reaches the tap.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace FoodJournal.Controls
{
    /// <summary>
    /// A unit shown as a link beside an entry; tapping it runs Command.
    /// </summary>
    public class UnitLine : Label
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(UnitLine));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public UnitLine()
        {
            // Indexing Resources throws if LabelLink is missing, and Application.Current must
            // already exist when the label is built.
            Style = (Style)Application.Current.Resources["LabelLink"];
            VerticalOptions = LayoutOptions.Center;
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(Command), source: this));
            GestureRecognizers.Add(tap);
        }
    }
}
