// Stand-in for FreshMvvm's navigation interface, with the members the app calls.
using System.Threading.Tasks;

namespace FreshMvvm
{
    public interface IPageModelCoreMethods
    {
        Task DisplayAlert(string title, string message, string cancel);

        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);

        Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel;

        Task PopPageModel(object data, bool modal = false, bool animate = true);

        Task PopToRoot(bool animate = true);
    }
}
