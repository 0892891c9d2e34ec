/*
 * Code-behind for a view whose content comes entirely from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Onboarding
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Nutrition : ContentView
	{
		public Nutrition()
		{
			// Builds the XAML-defined children; without this call the view stays empty.
			InitializeComponent();
		}
	}
}
