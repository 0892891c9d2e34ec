/*
 * Attached Command and CommandParameter properties that make any View tappable from XAML. Setting
 * either one finds or creates a single TapGestureRecognizer, kept in the private Recognizer
 * property, and copies both current values onto it. The two may therefore be set in any order, and
 * later changes reach the same recognizer.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace FoodJournal.Framework.AttachedProperties
{
	public class TappedGestureAttached
	{
		public static readonly BindableProperty CommandProperty =
			BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TappedGestureAttached), null, propertyChanged: OnChanged);

		public static readonly BindableProperty CommandParameterProperty =
			BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(TappedGestureAttached), null, propertyChanged: OnChanged);

		static readonly BindableProperty RecognizerProperty =
			BindableProperty.CreateAttached("Recognizer", typeof(TapGestureRecognizer), typeof(TappedGestureAttached), null);

		public static ICommand GetCommand(BindableObject bindable) => (ICommand)bindable.GetValue(CommandProperty);

		public static void SetCommand(BindableObject bindable, ICommand value) => bindable.SetValue(CommandProperty, value);

		public static object GetCommandParameter(BindableObject bindable) => bindable.GetValue(CommandParameterProperty);

		public static void SetCommandParameter(BindableObject bindable, object value) => bindable.SetValue(CommandParameterProperty, value);

		/// <summary>
		/// One recognizer of its own per view, so tap handlers declared in XAML stay untouched.
		/// </summary>
		static void OnChanged(BindableObject bindable, object oldValue, object newValue)
		{
			// Only a View has GestureRecognizers, so on any other bindable the property is stored
			// but does nothing.
			if (!(bindable is View view))
				return;

			var tap = (TapGestureRecognizer)view.GetValue(RecognizerProperty);
			if (tap == null)
			{
				view.GestureRecognizers.Add(tap = new TapGestureRecognizer());
				view.SetValue(RecognizerProperty, tap);
			}

			// Both values are copied on every change, so clearing Command keeps the recognizer,
			// now with no command.
			tap.Command = GetCommand(view);
			tap.CommandParameter = GetCommandParameter(view);
		}
	}
}
