/*
 * Code-behind for a content view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Onboarding
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Profile : ContentView
	{
		/// <summary>
		/// InitializeComponent builds the XAML-declared content; without it the view stays empty.
		/// </summary>
		public Profile () => InitializeComponent();
	}
}
