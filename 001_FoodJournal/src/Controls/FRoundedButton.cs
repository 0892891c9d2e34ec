/*
 * A Button subclass that adds nothing beyond an empty constructor.
 */
using Xamarin.Forms;

namespace FoodJournal.Controls
{
    public class FRoundedButton : Button
    {
        public FRoundedButton() { }
    }
}
