/*
 * Attached Command property for a ListView. Setting it hooks ItemTapped, and each tap clears the
 * selection and then runs the command with the tapped item if CanExecute allows it.
 */
using System.Windows.Input;
using Xamarin.Forms;
using FoodJournal.Framework.Utils;

namespace FoodJournal.Framework.AttachedProperties
{
	public class ListViewItemTappedAttached
	{
		public static readonly BindableProperty CommandProperty =
			BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(ListView), null, propertyChanged: OnItemTappedChanged);

		public static ICommand GetCommand(BindableObject bindable)
		{
			return (ICommand)bindable.GetValue(CommandProperty);
		}

		public static void SetCommand(BindableObject bindable, ICommand value)
		{
			bindable.SetValue(CommandProperty, value);
		}

		/// <summary>
		/// Removing and then adding the same handler keeps one subscription when one command
		/// replaces another, and none when the value is set to null.
		/// </summary>
		public static void OnItemTappedChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (oldValue != null)
			{
				var view = bindable as ListView;
				if (view != null)
				{
					view.ItemTapped -= OnItemTapped;
				}
			}

			if (newValue != null)
			{
				var view = bindable as ListView;
				if (view != null)
				{
					view.ItemTapped += OnItemTapped;
				}
			}
		}

		static readonly DoubleEventSupressor suppresstapped = new DoubleEventSupressor(50);
		static void OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			var item = e.Item;
			// The suppressor is static and shared by every ListView; taps for which Proceed
			// returns false are dropped before anything else happens.
			if (!suppresstapped.Proceed())
				return;

			ListView view = sender as ListView;
			// Clearing SelectedItem keeps the tapped row from staying selected.
			view.SelectedItem = null;
			ICommand command = GetCommand(view);

			if (command != null && command.CanExecute(item))
			{
				command.Execute(item);
			}
		}
	}
}
