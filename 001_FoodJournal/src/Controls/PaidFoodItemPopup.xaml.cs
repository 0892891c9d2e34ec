using FoodJournal.BL.ViewModels.Popup;
using FoodJournal.BL.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaidFoodItemPopup : ContentView
    {
        /// <summary>
        /// Code-behind holds no logic; the XAML binds to the popup's view model.
        /// </summary>
        public PaidFoodItemPopup()
        {
            // Loads the compiled XAML; bindings need a BindingContext from the caller.
            InitializeComponent();
        }
    }
}
