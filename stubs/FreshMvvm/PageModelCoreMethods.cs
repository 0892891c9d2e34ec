// Stand-in for FreshMvvm's default navigation: pushes and pops page models on their page's navigation stack.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class PageModelCoreMethods : IPageModelCoreMethods
    {
        readonly Page page;
        readonly FreshBasePageModel pageModel;

        public PageModelCoreMethods(Page page, FreshBasePageModel pageModel)
        {
            this.page = page;
            this.pageModel = pageModel;
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return page.DisplayAlert(title, message, cancel);
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return page.DisplayAlert(title, message, accept, cancel);
        }

        public Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel
        {
            // The stub's resolver builds the page model with Activator.CreateInstance, so the page
            // model needs a public parameterless constructor; FreshMvvm resolves page models
            // through its IoC container.
            var next = FreshPageModelResolver.ResolvePageModel(typeof(T), data, pageModel);
            return modal ? page.Navigation.PushModalAsync(next, animate) : page.Navigation.PushAsync(next, animate);
        }

        public async Task PopPageModel(object data, bool modal = false, bool animate = true)
        {
            if (modal)
            {
                await page.Navigation.PopModalAsync(animate);
                pageModel.RaisePageWasPopped();
            }
            else
            {
                await page.Navigation.PopAsync(animate);
            }
            if (data != null)
                pageModel.PreviousPageModel?.ReverseInit(data);
        }

        public Task PopToRoot(bool animate = true)
        {
            return page.Navigation.PopToRootAsync(animate);
        }
    }
}
