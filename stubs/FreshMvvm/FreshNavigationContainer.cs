// Stand-in for FreshMvvm's navigation container: a NavigationPage that tells page models when their page is popped.
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshNavigationContainer : NavigationPage
    {
        public FreshNavigationContainer(Page page)
            : this(page, null)
        {
        }

        public FreshNavigationContainer(Page page, string navigationServiceName)
            : base(page)
        {
            Popped += (sender, e) => PagePopped(e.Page);
            PoppedToRoot += (sender, e) =>
            {
                foreach (var popped in ((PoppedToRootEventArgs)e).PoppedPages)
                    PagePopped(popped);
            };
        }

        static void PagePopped(Page page)
        {
            (page.BindingContext as FreshBasePageModel)?.RaisePageWasPopped();
        }
    }
}
