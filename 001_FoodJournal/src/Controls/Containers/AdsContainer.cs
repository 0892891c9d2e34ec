using Xamarin.Forms;

namespace FoodJournal.Controls.Containers
{
    /// <summary>
    /// Banner host for the named Location. There is no banner ad network, so no ad is ever
    /// available and it stays hidden (as it would for premium users).
    /// </summary>
    public class AdsContainer : ContentView
    {
        public string Location { get; set; }

        public AdsContainer()
        {
            IsVisible = false;
        }
    }
}
