using FoodJournal.Framework.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(FoodJournal.Droid.Services.PlatformDimensions))]
namespace FoodJournal.Droid.Services
{
    /// <summary>
    /// Xamarin.Forms on Android lays pages out below the status bar, so they need no margin for it.
    /// </summary>
    public class PlatformDimensions : IPlatformDimensions
    {
        public int GetStatusBarMargin() => 0;
    }
}
