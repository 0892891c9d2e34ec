using Xamarin.Forms;

namespace FoodJournal.Pages.Base
{
    public abstract class BasePage : ContentPage
    {
        /// <summary>
        /// Releases what the page holds; pages with nothing to release keep this empty default.
        /// </summary>
        public virtual void DisposeResources()
        {
        }
    }
}
