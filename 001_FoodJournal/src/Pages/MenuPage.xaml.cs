/*
 * Builds the menu page from its XAML, records it in BootPerformanceLog, then binds a new
 * MenuPageModel.
 */
using FoodJournal.Framework.Performance;
using FoodJournal.PageModels;
using Xamarin.Forms;

namespace FoodJournal.Pages
{
	public partial class MenuPage : ContentPage
	{
		public MenuPage()
		{
			InitializeComponent();
			BootPerformanceLog.RecordClass(this);
			// Each MenuPage instance gets its own model.
			BindingContext = new MenuPageModel();
		}
	}
}
