/*
 * Wraps the navigation core methods of a detail page shown in the tablet split layout, pairing
 * them with the master page's MasterDetailNavigationCoreMethods.
 * MasterDetailNavigationContainer.SetDetail installs it on a newly resolved detail page model when
 * the master page already uses master/detail core methods. Alerts and the data-carrying
 * PushPageModel go to the detail page's original core methods, while PopToRoot goes to the master
 * side. PopPageModel with data chooses between the two by the depth of the detail navigation
 * stack, so backing out of the first detail page returns control to the master list.
 */
using FreshMvvm;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FoodJournal
{
    public class MasterDetailDetailCoreMethods : IPageModelCoreMethods
    {
        /// <summary>
        /// The master page's core methods. They also give access to the container and the depth of
        /// its detail stack.
        /// </summary>
        public MasterDetailNavigationCoreMethods MasterPage;
        /// <summary>
        /// The detail page model's original core methods, to which alerts, pushes and deeper pops
        /// are delegated.
        /// </summary>
        public IPageModelCoreMethods CoreMethods;
        public MasterDetailDetailCoreMethods(MasterDetailNavigationCoreMethods MasterPage,IPageModelCoreMethods CoreMethods)
        {
            this.MasterPage = MasterPage;
            this.CoreMethods = CoreMethods;
        }

        /// <summary>
        /// Explicit interface implementations that pass straight through to the detail page's own
        /// core methods.
        /// </summary>
        Task IPageModelCoreMethods.DisplayAlert(string title, string message, string cancel)
        {
            return CoreMethods.DisplayAlert(title, message, cancel);
        }

        Task<bool> IPageModelCoreMethods.DisplayAlert(string title, string message, string accept, string cancel)
        {
            return CoreMethods.DisplayAlert(title, message, accept, cancel);
        }

        /// <summary>
        /// Forwards to the detail page's original core methods unchanged.
        /// </summary>
        public Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel
        {
            return CoreMethods.PushPageModel<T>(data, modal, animate);
        }

        /// <summary>
        /// Always delegates to the master page's core methods, whatever the detail stack holds.
        /// </summary>
        public Task PopToRoot(bool animate)
        { 
                return MasterPage.PopToRoot(animate);
            } 

        public Task PopPageModel(object data, bool modal = false, bool animate = true)
        {
            // For example, with only the detail root on the stack the count is 1, so nothing can
            // be popped inside the detail and the call becomes PopToRoot on the master side. With
            // two or more pages, the detail's own pop runs with the given data. A count of 0,
            // meaning the detail is not a navigation page, takes the same route as 1.
            if (MasterPage.MasterDetailNavigationContainer.DetailNavigationStackCount <= 1)
            {
                // This is the root page of the details container return to the list
                return PopToRoot(animate);

            }
            else
            {

                return CoreMethods.PopPageModel(data, modal, animate);
            }
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            throw new NotImplementedException();
        }

        public Task PushPageModel<T, TPage>(object data, bool modal = false, bool animate = true)
            where T : FreshBasePageModel where TPage : Page
        {
            throw new NotImplementedException();
        }

        public Task PopPageModel(bool modal = false, bool animate = true)
        {
            throw new NotImplementedException();
        }

        public Task PushPageModel<T>(bool animate = true) where T : FreshBasePageModel
        {
            throw new NotImplementedException();
        }

        public Task PushPageModel<T, TPage>(bool animate = true)
            where T : FreshBasePageModel where TPage : Page
        {
            throw new NotImplementedException();
        }

        public Task PushPageModel(Type pageModelType, bool animate = true)
        {
            throw new NotImplementedException();
        }

        public void RemoveFromNavigation()
        {
            throw new NotImplementedException();
        }

        public void RemoveFromNavigation<TPageModel>(bool removeAll = false) where TPageModel : FreshBasePageModel
        {
            throw new NotImplementedException();
        }

        public Task<string> PushPageModelWithNewNavigation<T>(object data, bool animate = true) where T : FreshBasePageModel
        {
            throw new NotImplementedException();
        }

        public Task PushNewNavigationServiceModal(IFreshNavigationService newNavigationService,
            FreshBasePageModel[] basePageModels,
            bool animate = true)
        {
            throw new NotImplementedException();
        }

        public Task PushNewNavigationServiceModal(FreshTabbedNavigationContainer tabbedNavigationContainer,
            FreshBasePageModel basePageModel = null,
            bool animate = true)
        {
            throw new NotImplementedException();
        }

        public Task PushNewNavigationServiceModal(FreshMasterDetailNavigationContainer masterDetailContainer,
            FreshBasePageModel basePageModel = null,
            bool animate = true)
        {
            throw new NotImplementedException();
        }

        public Task PushNewNavigationServiceModal(IFreshNavigationService newNavigationService,
            FreshBasePageModel basePageModels,
            bool animate = true)
        {
            throw new NotImplementedException();
        }

        public Task PopModalNavigationService(bool animate = true)
        {
            throw new NotImplementedException();
        }

        public void SwitchOutRootNavigation(string navigationServiceName)
        {
            throw new NotImplementedException();
        }

        public Task<FreshBasePageModel> SwitchSelectedRootPageModel<T>() where T : FreshBasePageModel
        {
            throw new NotImplementedException();
        }

        public Task<FreshBasePageModel> SwitchSelectedTab<T>() where T : FreshBasePageModel
        {
            throw new NotImplementedException();
        }

        public Task<FreshBasePageModel> SwitchSelectedMaster<T>() where T : FreshBasePageModel
        {
            throw new NotImplementedException();
        }

        public void BatchBegin()
        {
            throw new NotImplementedException();
        }

        public void BatchCommit()
        {
            throw new NotImplementedException();
        }
    }
}
