/*
 * A ScrollView subclass that adds nothing beyond an empty constructor.
 */
using Xamarin.Forms;

namespace FoodJournal.Controls
{
    public class ScrollViewEx : ScrollView
    {
        public ScrollViewEx() { }
    }
}
