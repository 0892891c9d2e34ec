using Xamarin.Forms;

namespace FoodJournal.Controls
{
    /// <summary>
    /// UWP acrylic background; no other platform resolves it, so it does nothing there.
    /// </summary>
    public class AcrylicEffect : RoutingEffect
    {
        public AcrylicEffect() : base("FoodJournal.AcrylicEffect")
        {
        }
    }

    public class AcrylicEffectLight : RoutingEffect
    {
        public AcrylicEffectLight() : base("FoodJournal.AcrylicEffectLight")
        {
        }
    }
}
