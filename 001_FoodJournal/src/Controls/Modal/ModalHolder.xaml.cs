/*
 * Builds the holder from its XAML and places the given view inside ContentGrid, so the passed view
 * becomes the holder's content.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls.Modal
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ModalHolder : ContentView
	{
		public ModalHolder (ContentView content)
		{
			InitializeComponent();

			ContentGrid.Children.Add(content);
		}

		void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
		{
			
		}
	}
}
