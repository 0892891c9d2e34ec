using Xamarin.Forms;

namespace FoodJournal.Controls
{
    /// <summary>
    /// A label whose platform renderer shrinks the font to fit; without one it is a plain Label.
    /// </summary>
    public class FExpandingLabel : Label
    {
    }
}
