using Xamarin.Forms;

namespace FoodJournal.Controls
{
    /// <summary>
    /// The app's borderless picker; the border is a platform look, so here it is a plain Picker.
    /// </summary>
    public class FJPicker : Picker
    {
    }
}
