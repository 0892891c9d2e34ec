/*
 * A content view whose layout comes from its paired XAML markup, built when the view is
 * constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace FoodJournal.Pages.Onboarding
{
	[global::Xamarin.Forms.Xaml.XamlCompilation (global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class AboutYou : global::Xamarin.Forms.ContentView
	{
		
		public AboutYou ()
		{
			// Builds the XAML-declared children; code reading named elements must run after this
			// call.
			InitializeComponent ();
		}
	}
}
