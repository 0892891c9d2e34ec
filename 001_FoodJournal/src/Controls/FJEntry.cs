using Xamarin.Forms;

namespace FoodJournal.Controls
{
    /// <summary>
    /// The app's borderless entry; the border is a platform look, so here it is a plain Entry.
    /// </summary>
    public class FJEntry : Entry
    {
    }
}
