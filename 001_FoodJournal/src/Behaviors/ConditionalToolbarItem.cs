/*
 * On attach, adds its ToolbarItem to the page only when Platforms is null, equals "all", or
 * contains the current runtime platform name, all compared case-insensitively. Nothing is removed
 * on detach.
 */
using System;
using Xamarin.Forms;

namespace FoodJournal.Behaviors
{
	public class ConditionalToolbarItem : Behavior<Page>
	{
		string platforms;
		ToolbarItem toolbarItem;

		public string Platforms
		{
			get { return platforms; }
			set
			{
				if (String.Equals(platforms, value, StringComparison.Ordinal))
					return;

				platforms = value;
				OnPropertyChanged();
			}
		}
		public ToolbarItem ToolbarItem
		{
			get { return toolbarItem; }
			set { if (Equals(toolbarItem, value)) return; toolbarItem = value; OnPropertyChanged(); }
		}

		protected override void OnAttachedTo(Page bindable)
		{
			// e.g. Platforms "iOS,Android" adds the item when running on Android.
			if (Platforms == null || Platforms.ToLower() == "all" || Platforms.ToLower().Contains(Device.RuntimePlatform.ToLower()))
				bindable.ToolbarItems.Add(ToolbarItem);
			base.OnAttachedTo(bindable);
		}
	}
}
