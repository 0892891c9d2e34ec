using Xamarin.Forms;

namespace FoodJournal.Controls
{
    public partial class PaidFoodItemPopup : ContentView
    {
        public PaidFoodItemPopup()
        {
            // Builds the layout from markup; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
