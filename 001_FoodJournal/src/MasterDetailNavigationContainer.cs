/*
 * Master/detail container that caches one navigation page per detail page model type and switches
 * the detail area between them. AppNavigation creates it and drives it through SetDetail for the
 * flyout layout and PushMasterPage for the split tablet layout. CreateMenuPage builds the menu
 * side only when UseMenu is set. Reusing a cached detail re-initializes its page model and pops it
 * to its root instead of building a new page.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using FoodJournal.Framework;
using FoodJournal.Extensions;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Logging;
using FoodJournal.PageModels.Base;
using FreshMvvm;
using Xamarin.Forms;

namespace FoodJournal
{
    public class MasterDetailNavigationContainer : FreshMvvm.FreshMasterDetailNavigationContainer
    {
        /// <summary>
        /// The Grid that forms the content of the detail navigation page's root page. It is null
        /// when that root is not a ContentPage or its content is not a Grid.
        /// </summary>
        public Grid PopupGrid => ((Detail as NavigationPage).RootPage as ContentPage)?.Content as Grid;


        /// <summary>
        /// 0 when there is no detail navigation page. MasterDetailDetailCoreMethods compares this
        /// value with 1 to decide whether a pop leaves the detail.
        /// </summary>
        public int DetailNavigationStackCount => (Detail as NavigationPage)?.Navigation?.NavigationStack?.Count ?? 0;
        public static int LastID = 0;

        private bool UseMenu;

        /// <summary>
        /// Each new container takes the next value of the static counter, starting at 0, and traces
        /// identify it by that value.
        /// </summary>
        public int ID = LastID++;
        /// <summary>
        /// Keyed by page model type, so each detail page model is resolved once per container and
        /// reused after that.
        /// </summary>
        private Dictionary<Type, NavigationPage> Detailpages = new Dictionary<Type, NavigationPage>();
        public MasterDetailNavigationContainer(bool UseMenu)
        {
            this.UseMenu = UseMenu;
            Dictionary<string, string> p = new Dictionary<string, string>()
                    {
                      { "usemenu", UseMenu.ToString()},
                        { "id", ID.ToString()},
                      { "ms", DateTime.Now.Subtract(IOCContainer.Resolve<ISessionService>().SessionStartTime).TotalMilliseconds.ToString()}    
                    };
            Logger.Trace("MasterDetailNavigationContainer", p);
            Messages.NavigationMessage.Subscribe(this, Messages.NavigationMessage.Message.OpenMenu, OpenMenu);
            if (Device.RuntimePlatform == Device.iOS)
            {
                IsGestureEnabled = false;
            }

        }

        private void OpenMenu(Messages.NavigationMessage navigationMessage)
        {
            // Shows the master and returns its navigation page, if it has one, to its root page.
            IsPresented = true;
            (Master as NavigationPage)?.PopToRootAsync();
        }

        public async void SetDetail(Type pageModelType, object data, bool force = true)
        {
            bool istablet = AppNavigation.Current.IsTablet;
            // On tablets, a popup left open on the master page is closed before the detail
            // changes.
            if (Detail != null && istablet)
            {
                ContentPage displayingpage = (Master as NavigationPage)?.CurrentPage as ContentPage;
                var popupmodel = (displayingpage)?.BindingContext as BasePageModel;
                popupmodel?.CoreMethods?.ClosePopup();
            }
            bool contains =Detailpages.ContainsKey(pageModelType);

            if (!Detailpages.TryGetValue(pageModelType, out NavigationPage detailPage))
            {
                Page page = FreshPageModelResolver.ResolvePageModel(pageModelType, data);

                if (istablet)
                {
                    var currentPage = (Master as NavigationPage)?.CurrentPage as ContentPage;
                    var coreMethods = (currentPage?.BindingContext as BasePageModel)?.CoreMethods as MasterDetailNavigationCoreMethods;
                    // The detail's core methods are wrapped only when the master page model
                    // already uses master/detail core methods, so that the detail's pops can fall
                    // back to the master.
                    if (coreMethods != null)
                    {
                        (page.BindingContext as BasePageModel).CoreMethods = new MasterDetailDetailCoreMethods(coreMethods, (page.BindingContext as BasePageModel).CoreMethods);
                    }
                }


                detailPage = new SafeNavigationContainer(page, pageModelType.ToString());

                if (!UseMenu)
                {
                    detailPage.BarBackgroundColor = Color.White;
                }

                Detailpages.Add(pageModelType, detailPage);
            }
            else
            {
                // A cached page is re-initialized with the new data when forced, which is the
                // default, or when it is not the detail being shown. It is then popped to its
                // root.
                if (force || Detail != detailPage)
                    (detailPage.RootPage.BindingContext as FoodJournal.PageModels.Base.BasePageModel).Init(data);

                await (detailPage.Navigation).PopToRootAsync();
            }

            Dictionary<string, string> p = new Dictionary<string, string>()
                    {
                        { "type", pageModelType.ToString()},
                        { "detailnotnull",(Detail!=null).ToString() },
                        { "istablet",istablet.ToString() },
                        { "contains",contains .ToString()},
                        { "detaildifferent",(Detail!=detailPage).ToString()},
                      { "ms", DateTime.Now.Subtract(IOCContainer.Resolve<ISessionService>().SessionStartTime).TotalMilliseconds.ToString()}
                    };
            Logger.Trace("SetDetail", p);
           
                if (Detail != detailPage)
                    Detail = detailPage;

            try
            {
                // In SplitOnPortrait mode the flyout is closed once a choice is made; any
                // exception from this step is swallowed.
                if (MasterBehavior == MasterBehavior.SplitOnPortrait)
                    IsPresented = false;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Set only by CreateMenuPage on tablets with a menu. PushMasterPage relies on it when
        /// UseMenu is set.
        /// </summary>
        NavigationPage leftNavPage;

        public async void PushMasterPage(Page leftPage, Type rightPageModelType, object rightPageData)
        {

            // With a menu, the left page is pushed on top of the menu page so the menu stays
            // beneath it. Without a menu, the left page replaces Master outright.
            if (UseMenu)
            {
                await leftNavPage.Navigation.PopToRootAsync();
                await leftNavPage.Navigation.PushAsync(leftPage);
            }
            else
            {
                Master = leftPage;
            }

            SetDetail(rightPageModelType, rightPageData);
        }


        protected override void CreateMenuPage(string menuPageTitle, string menuIcon = null)
        {
            if (UseMenu)
            {
                var menuPage = new Pages.MenuPage();
                menuPage.Title = menuPageTitle;

                // Tablets wrap the menu in a navigation page with no bar so that split master
                // pages can be pushed over it. Phones use the menu page as Master directly.
                if (AppNavigation.Current.IsTablet)
                {
                    leftNavPage = new NavigationPage(menuPage);
                    leftNavPage.Title = menuPageTitle; 
                    if (menuIcon != null)
                    {
                        leftNavPage.Icon = menuIcon;
                    }
                    NavigationPage.SetHasNavigationBar(menuPage, false);
                    Master = leftNavPage;
                }
                else
                {
                    if (menuIcon != null)
                    {
                        menuPage.Icon = menuIcon;
                    }
                    Master = menuPage;
                }
            }
        }

        protected override Page CreateContainerPage(Page page)
        {
            return base.CreateContainerPage(page);
        }
    }
}
