using Xamarin.Forms;

namespace FoodJournal.Controls.Effects
{
    /// <summary>
    /// Marks a view as required for ValidatingPageExtension; no platform part.
    /// </summary>
    public class Required : RoutingEffect
    {
        public Required() : base("FoodJournal.Required")
        {
        }
    }
}
