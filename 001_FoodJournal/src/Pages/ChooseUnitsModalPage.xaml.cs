/*
 * Modal page whose layout comes from its XAML markup, loaded in the constructor.
 */
namespace FoodJournal.Pages
{
	public partial class ChooseUnitsModalPage : global::FoodJournal.Pages.Base.BasePage
	{
		public ChooseUnitsModalPage()
		{
			this.InitializeComponent();
		}

        /// <summary>
        /// Empty override: disposing this page runs no cleanup.
        /// </summary>
        public override void DisposeResources()
        {
        }
	}
}
