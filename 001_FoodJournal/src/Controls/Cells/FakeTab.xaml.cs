/*
 * Grid-based tab whose XAML click handler re-raises the click as Clicked, carrying the bound item.
 */
using System;
using FoodJournal.Models;
using Xamarin.Forms;

namespace FoodJournal.Controls.Cells
{
	public partial class FakeTab : Grid
	{
		public event EventHandler<SelectableItemModel> Clicked;

		public FakeTab()
		{
			InitializeComponent();
		}

		private void FakeButton_OnClicked(object sender, EventArgs e)
		{
			// The as cast passes null if the binding context is not a SelectableItemModel.
			Clicked.Invoke(this, (sender as FakeTab).BindingContext as SelectableItemModel);
		}
	}
}
