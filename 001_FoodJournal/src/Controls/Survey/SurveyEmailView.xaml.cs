/*
 * Wraps an email entry and raises FocusChanged with true when it gains focus and false when it
 * loses it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls.Survey
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class SurveyEmailView : StackLayout
	{
		public event EventHandler<bool> FocusChanged;

		public SurveyEmailView ()
		{
			InitializeComponent ();

			email.Focused += Editor_Focused;
			// One handler serves both events, and e.IsFocused tells them apart.
			email.Unfocused += Editor_Focused;
		}

		void Editor_Focused(object sender, FocusEventArgs e)
		{
			this.FocusChanged?.Invoke (this, e.IsFocused);
		}
	}
}
