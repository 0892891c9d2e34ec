/*
 * Grid whose XAML click handler raises Clicked with the sender's bound MealTabItemModel, in the
 * same way as FakeTab.
 */
using System;
using FoodJournal.Models;
using Xamarin.Forms;

namespace FoodJournal.Controls.Cells
{
	public partial class FakeTransparentTab : Grid
	{
		public event EventHandler<MealTabItemModel> Clicked;

		public FakeTransparentTab()
		{
			InitializeComponent();
		}

		private void FakeButton_OnClicked(object sender, EventArgs e)
		{
			// A binding context of any other type reaches subscribers as null.
			Clicked.Invoke(this, (sender as FakeTransparentTab).BindingContext as MealTabItemModel);
		}
	}
}
