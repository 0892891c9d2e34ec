/*
 * Clears a ListView's selection right after each selection, so rows respond like taps without
 * staying selected. While attached, the list is exposed through AssociatedObject.
 */
using Xamarin.Forms;

namespace FoodJournal.Behaviors
{
	public class ClearListViewCellSelectionBehavior : Behavior<ListView>
	{
		ListView associatedObject;
		public ListView AssociatedObject
		{
			get { return associatedObject; }
			private set { if (Equals(associatedObject, value)) return; associatedObject = value; OnPropertyChanged(); }
		}

		protected override void OnAttachedTo(ListView bindable)
		{
			base.OnAttachedTo(bindable);
			AssociatedObject = bindable;
			bindable.ItemSelected += OnItemSelected;
		}

		void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Resetting SelectedItem to null raises ItemSelected again with a null item, and this
			// guard ends that second round.
			if (e.SelectedItem == null)
				return;
			var listView = (ListView)sender;
			listView.SelectedItem = null;
		}

		protected override void OnDetachingFrom(ListView bindable)
		{
			base.OnDetachingFrom(bindable);
			bindable.ItemSelected -= OnItemSelected;
			AssociatedObject = null;
		}
	}
}
