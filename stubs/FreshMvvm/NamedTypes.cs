// Stand-ins for FreshMvvm types the app only names in members it does not support.
using Xamarin.Forms;

namespace FreshMvvm
{
    public interface IFreshNavigationService
    {
    }

    public class FreshTabbedNavigationContainer : TabbedPage
    {
    }
}
