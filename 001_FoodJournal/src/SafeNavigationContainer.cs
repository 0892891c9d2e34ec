/*
 * A FreshNavigationContainer subclass that adds no behavior; both constructors pass their
 * arguments straight to the base.
 */
using FoodJournal;
using Xamarin.Forms;
using FreshMvvm;

namespace FoodJournal
{
	public class SafeNavigationContainer : FreshNavigationContainer
	{
		public SafeNavigationContainer(Page page)
			: base(page)
		{ }

		public SafeNavigationContainer(Page page, string navigationPageName)
			: base(page, navigationPageName)
		{
		}
	}
}
