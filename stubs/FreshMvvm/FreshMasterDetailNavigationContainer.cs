// Stand-in for FreshMvvm's master/detail container: builds the menu page on Init and wraps detail pages.
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshMasterDetailNavigationContainer : MasterDetailPage
    {
        public void Init(string menuTitle, string menuIcon = null)
        {
            CreateMenuPage(menuTitle, menuIcon);
        }

        protected virtual void CreateMenuPage(string menuPageTitle, string menuIcon = null)
        {
            Master = new ContentPage { Title = menuPageTitle, IconImageSource = menuIcon };
        }

        protected virtual Page CreateContainerPage(Page page)
        {
            return new FreshNavigationContainer(page);
        }
    }
}
