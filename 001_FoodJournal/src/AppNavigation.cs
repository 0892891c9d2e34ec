/*
 * Builds the app's menu of pages and turns a chosen menu item into the application's main page.
 * LoadPages fills the static AllMenuItems list, whose first entry is the home page. Navigation
 * messages, SetStartPage and the IsTablet setter all lead into SetPage. SetPage marks the item
 * selected and picks one of three layouts: a split master/detail view on tablets for items with a
 * MasterPageType, a flyout detail when UseMenu is set, or a plain navigation page. SetMainPage
 * then swaps Application.Current.MainPage, and a shared DoubleEventSupressor makes SetPage drop
 * calls that arrive while a swap is being suppressed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FoodJournal.Extensions;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FoodJournal.Models;
using FoodJournal.PageModels;
using FoodJournal.PageModels.Base;
using FreshMvvm;
using Xamarin.Forms;

namespace FoodJournal
{
    public class AppNavigation : BL.BLService
    {
        /// <summary>
        /// Static, so every AppNavigation instance shares one list. Index 0 is treated as the home
        /// page by NavigateHome, MenuItemSelected and SetStartPage.
        /// </summary>
        public static List<MenuItemModel> AllMenuItems = new List<MenuItemModel>();

        public bool UseMenu;

        private static readonly ThreadLocal<int> threadids = new ThreadLocal<int>();

        /// <summary>
        /// Invoked at the end of SetMainPage with true and with whether the split tablet layout was
        /// used.
        /// </summary>
        public Action<bool,bool> OnNavigated;
        public static Action OnMainPageSet;

        private static int threadcount = 0;

        /// <summary>
        /// Reads the instance held by the running App, so it presumes Application.Current is an
        /// App.
        /// </summary>
        public static AppNavigation Current => ((App)Xamarin.Forms.Application.Current).AppNavigation;
        public bool IsTablet
        {
            get
            {
                return isTablet;
            }

            set
            {
                try
                {
                    // Only a real change triggers a relayout. The selected item is re-set only
                    // when it has a MasterPageType, since only those items lay out differently on
                    // tablet and phone.
                    if (isTablet != value)
                    {
                        isTablet = value;

                        // Reapply the currently selected page for the new layout
                        MenuItemModel separateMenu = AllMenuItems.Where(m => m.IsSelected).FirstOrDefault();
                        if (separateMenu?.MasterPageType != null)
                        {
                            SetPage(separateMenu);
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Errors during the relayout are logged rather than thrown, so assigning
                    // IsTablet does not fail the caller.
                    Logger.Warning(ex, nameof(IsTablet));
                }
            }
        }
        /// <summary>
        /// Resolved once when the instance is created; SetPage uses it to record navigation traces.
        /// </summary>
        ISessionService session = IOCContainer.Resolve<ISessionService>();

        public static MenuItemModel SettingsMenu
        {
            get
            {
                // First throws if no item has this caption, for example before LoadPages has run.
                return AllMenuItems.Where(i => i.Caption == Resources.AppResources.SettingsScreen).First();
            }
        }

        public static MenuItemModel AboutMenu
        {
            get
            {
                return AllMenuItems.Where(i => i.Caption == Resources.AppResources.About).First();
            }
        }
        private bool isTablet;



        /// <summary>
        /// Shared by SetPage, which checks Proceed before doing anything, and by SetMainPage, which
        /// calls Suppress around the main page swap.
        /// </summary>
        public static DoubleEventSupressor doubleEventSupressor=new DoubleEventSupressor(500);
        private IFreshPageModelMapper PageModelMapper { get; set; } =
            new FreshPageModelMapper();

        public AppNavigation(bool UseMenu, bool IsTablet, Action<bool, bool> OnNavigated)
        {
            this.UseMenu = UseMenu;
            // Sets the backing field rather than the property, so construction does not run the
            // IsTablet setter's SetPage.
            this.isTablet = IsTablet;
            this.OnNavigated = OnNavigated;
            Messages.NavigationMessage.Subscribe(this, Messages.NavigationMessage.Message.NavigateHome, NavigateHome);
            Messages.NavigationMessage.Subscribe(this, Messages.NavigationMessage.Message.SelectMenuItem, MenuItemSelected);
            Messages.NavigationMessage.Subscribe(this, Messages.NavigationMessage.Message.NavigateToAbout, NavigateToAbout);
        


            var ms = new Dictionary<string, string>();
            ms.Add("usemenu", UseMenu.ToString());
            // Milliseconds since the session started, logged with the menu mode as a startup
            // timing trace.
            ms.Add("ms", DateTime.Now.Subtract(IOCContainer.Resolve<ISessionService>().SessionStartTime).TotalMilliseconds.ToString());
            Logger.Trace("AppNavigation", ms);


        }

        public void NavigateHome(Messages.NavigationMessage message)
        {
            // Indexing throws if LoadPages has not filled the list yet.
            SetPage(AllMenuItems[0]);
        }

        public void NavigateToAbout(Messages.NavigationMessage message)
        {
            SetPage(AboutMenu);
        }
        private void MenuItemSelected(Messages.NavigationMessage message)
        {
            // Any message data that is not a MenuItemModel, including null, falls back to the home
            // entry.
            MenuItemModel selectedMenu = message.Data as MenuItemModel;
            if (selectedMenu == null)
            {
                selectedMenu = AllMenuItems[0];
            }
            var ms = new Dictionary<string, string>();
            ms.Add("menu", selectedMenu.PageModelType?.ToString());
            Logger.Trace("MenuItem", ms);
            SetPage(selectedMenu);


            // Choosing Today also asks period listeners to show today's date, together with the
            // period that the user's selected meals give for the current time.
            if (selectedMenu.Caption == Resources.AppResources.Today)
            {
                // Reset to today
                Messages.PeriodMessage.SendDisplayRequested(DateTime.Now.Date, BL.Utils.UserSettingsUtils.GetCurrentPeriod(BL.BLService.UserSettings.SelectedMeals, DateTime.Now));
            }

        }

        public void SetStartPage()
        {
          
            // Rebuilds the list from scratch and then shows the first entry, which AddPage marked
            // as selected.
            LoadPages();
            SetPage(AllMenuItems[0]);
        }

        private void LoadPages()
        {
            AllMenuItems.Clear();
            // Order matters here: the first page added becomes home and starts selected. Entries
            // given a final type argument get the split tablet layout. The two entries passing
            // true for Bottom are placed at the bottom of the menu.
            AddPage(typeof(PageModels.Today.PhoneMealContainerPageModel), Resources.AppResources.Today, "today", "\xE787", false, typeof(PageModels.Today.MealListPageModel));
            AddPage(typeof(PageModels.Exercise.WorkoutListPageModel), Resources.AppResources.Period_Exercise, "exercises", "\xE805", false, typeof(PageModels.Exercise.WorkoutListPageModel));

            AddPage(typeof(PageModels.Weight.WeightPageModel), Resources.AppResources.Weight, "weight_tracker", "\xE81B", false);

            AddPage(typeof(PageModels.Journal.JournalPageModel), Resources.AppResources.OpenJournal, "journal", "\xE7C3", false);
            AddPage(typeof(PageModels.Report.ReportPageModel), Resources.AppResources.OpenReport, "report", "\xE904", false);
            AddPage(typeof(PageModels.Recipes.RecipeListPageModel), Resources.AppResources.Recipes, "recipes", "\xE81E", false, typeof(PageModels.Recipes.RecipeListPageModel));

            AddPage(typeof(PageModels.Goals.GoalsPageModel), Resources.AppResources.Goals, "goals", "\xE7C1", false);
            AddPage(typeof(PageModels.Settings.SettingsPageModel), Resources.AppResources.SettingsScreen, "settings", "\xE713", true);
            AddPage(typeof(PageModels.AboutPageModel), Resources.AppResources.About, "about", "\xE897", true);

        }

        static string ImagePath(string name)
        {
            // For example, "today" becomes "Assets/Images/today.png" on UWP and WPF and stays
            // "today" on other platforms.
            if (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.WPF)
            {
                return $"Assets/Images/{name}.png";
            }
            else
            {
                return name;
            }
        }

        public void AddPage(Type PageModelType, string MenuName, string Image, string FontIcon, bool Bottom, Type MasterPageType = null)
        {
            // Each item gets a colored icon plus a "_gray" variant for its unselected state.
            // IsSelected is true only for the first item added to an empty list.
            AllMenuItems.Add(new MenuItemModel
            {
                PageModelType = PageModelType,
                MasterPageType=MasterPageType,
                Caption = MenuName,
                FontIcon=FontIcon,
                IconSource = ImagePath(Image),
                UnselectedIconSource = ImagePath(Image + "_gray"),
                IsSelected = AllMenuItems.Count == 0,
                IsBottomPlacedIn = Bottom
            });
        }

        private MasterDetailNavigationContainer MasterDetailNav
        {
            get
            {
                // Reuses the current main page when it is already a master/detail container.
                // Otherwise every read builds and initializes a new container, which is why
                // SetPage reads this property once into a local.
                MasterDetailNavigationContainer master =  Application.Current.MainPage as MasterDetailNavigationContainer;

                if (master == null)
                {
                    // iOS tablets get the tablet subclass. Tablets split the view permanently,
                    // while phones split only in portrait.
                    if (Device.RuntimePlatform == Device.iOS && IsTablet)
                    {
                        master = new TabletMasterDetailNavigationContainer(UseMenu);
                    }
                    else
                    {
                        master = new MasterDetailNavigationContainer(UseMenu);
                    }

                    master.Init(Resources.AppResources.Menu, "menu.png");
                    master.MasterBehavior = IsTablet ? MasterBehavior.Split : MasterBehavior.SplitOnPortrait;
                    Dictionary<string, string> p = new Dictionary<string, string>()
                    {
                        { "id", master?.ID.ToString() },
                        { "tablet", IsTablet.ToString() },
                        { "usemenu", UseMenu.ToString() },
                        { "existing",(Application.Current.MainPage as MasterDetailNavigationContainer)?.ID.ToString() },
                        { "double", (!doubleEventSupressor.Proceed()).ToString() },
                        {"threadid",ThreadId().ToString() },
                      { "ms", DateTime.Now.Subtract(IOCContainer.Resolve<ISessionService>().SessionStartTime).TotalMilliseconds.ToString()}    
                    };
                    Logger.Trace("SetFromProperty", p);
                }
                return master;
            }
        }
        private void SetPage(MenuItemModel menuitem)
        {
            // While suppression is active the call is dropped and only logged with the current
            // stack trace. The try/catch keeps a failure to read the stack from stopping that log.
            if (!doubleEventSupressor.Proceed())
            {

               
                Dictionary<string, string> p = new Dictionary<string, string>();
                try
                {
                    var stack = Environment.StackTrace;
                    p.Add("stack", stack);
                }
                catch
                {

                }
                Logger.Trace("SuppressingSetPage", p);
                return;
            }

            Page navpage = null;
            // Exactly the chosen item ends up selected; if menuitem is not in the list, no item is
            // selected.
            foreach (MenuItemModel item in AllMenuItems)
            {
                item.IsSelected = item == menuitem;
            }

            // menuitem.PageModelType must be non-null from here on, since ToString is called on
            // it.
            StaticSettings.LastNavigation = menuitem.PageModelType.ToString();
            session.RecordTrace("Nav.SetPage", menuitem.PageModelType.ToString(), false);

            bool IsSplit = false;

            // On a tablet, show the page as a split master/detail view
            if (IsTablet && menuitem.MasterPageType != null)
            {
                MasterDetailNavigationContainer MasterDetailNav = this.MasterDetailNav;
                navpage = MasterDetailNav;
            

                // Resolves the master page model, then maps its type name to a page type name
                // through the mapper. Throws if that page type cannot be loaded.
                FreshBasePageModel pagemodel = IOCContainer.Resolve(menuitem.MasterPageType) as FreshBasePageModel;

                var pagetypename = PageModelMapper.GetPageTypeName(menuitem.MasterPageType);

                var type = Type.GetType(pagetypename);
                if (type == null)
                {
                    throw new Exception($"{pagetypename} not found");
                }

                var page = IOCContainer.Resolve(type) as ContentPage;
                // Pages without their own template get the menu template from the application
                // resources, using the UWP variant on UWP.
                if (page.ControlTemplate == null)
                {
                    if (Device.RuntimePlatform == Device.UWP)
                    {
                        page.ControlTemplate = Xamarin.Forms.Application.Current.Resources["UWPMenuPageTemplate"] as ControlTemplate;
                    }
                    else
                    {
                        page.ControlTemplate = Xamarin.Forms.Application.Current.Resources["MenuPageTemplate"] as ControlTemplate;
                    }
                }


                FreshPageModelResolver.BindingPageModel(null, page, pagemodel);

                Page leftpage = null;
                // With a menu, the page is later pushed onto the container's left navigation page,
                // so it is used bare. Without a menu, it is wrapped in its own NavigationPage
                // titled with the caption.
                if (UseMenu)
                {
                    leftpage = page;
                }
                else
                {
                    leftpage = new NavigationPage(page)
                    {
                        Title = menuitem.Caption
                    };
                }
                BasePageModel pageModel = page.BindingContext as BasePageModel;
                // The master page model must implement ISplitMasterPage, because it supplies the
                // type and data of the detail page model first shown beside it.
                ISplitMasterPage master = pageModel as ISplitMasterPage;

                var detailpage = master.GetDefaultDetailPageModelTypeAndData();
                // Replacing CoreMethods routes the master page model's navigation through the
                // split container.
                pageModel.CoreMethods = new MasterDetailNavigationCoreMethods(pageModel, MasterDetailNav);

                MasterDetailNav.MasterBehavior = MasterBehavior.Split;

                MasterDetailNav.PushMasterPage(leftpage, detailpage.Item1, detailpage.Item2);
                IsSplit = true;

            }
       else if (UseMenu) // Use a flyout
            {
                MasterDetailNavigationContainer MasterDetailNav = this.MasterDetailNav;
                navpage = MasterDetailNav;
               // The flyout shows the item's page model as the detail, with no init data.
               MasterDetailNav.SetDetail(menuitem.PageModelType, null);
            }
            else
            {
                // Without a menu, the page becomes the main page directly, inside a white-barred
                // navigation container.
                Page page = FreshPageModelResolver.ResolvePageModel(menuitem.PageModelType, null);
                NavigationPage nav = new SafeNavigationContainer(page);
                nav.Title = menuitem.Caption;
                nav.BarBackgroundColor = Color.White;
                navpage = nav;
            }

            SetMainPage(navpage,IsSplit);
        }

    

        private static int ThreadId()
        {
            // Gives each thread a sequential number on its first call so that logs can tell
            // threads apart. For example, the first two threads to log get 1 and 2.
            if (!threadids.IsValueCreated)
            {
                threadids.Value = (threadcount = threadcount + 1);
            }
            return threadids.Value;

        }

        private async void SetMainPage(Xamarin.Forms.Page mainpage,bool IsSplit)
        {
            // When re-selecting an item reuses the current container, the main page is left alone
            // and OnNavigated is not invoked.
            if (Application.Current.MainPage == mainpage)
            {
                return;
            }


            bool foundone = true;
            // foundone is true when an existing main page is being replaced rather than set for
            // the first time.
            if (Application.Current.MainPage == null)
            {
                foundone = false;
            }




            // Suppressing before the await and again after the swap means SetPage calls that
            // arrive during the Android delay, or right after the swap, are dropped.
            doubleEventSupressor.Suppress();
            Dictionary<string, string> p = new Dictionary<string, string>()
                    {
                        { "type", mainpage.ToString() },
                        { "id", (mainpage as MasterDetailNavigationContainer)?.ID.ToString() },
                        { "tablet", IsTablet.ToString() },
                        { "usemenu", UseMenu.ToString() },
                        { "existing",(Application.Current.MainPage as MasterDetailNavigationContainer)?.ID.ToString() },
                        { "delay", (foundone).ToString() },
                        { "double", (!doubleEventSupressor.Proceed()).ToString() },
                         
                      {"threadid",ThreadId().ToString() },
                      { "ms", DateTime.Now.Subtract(IOCContainer.Resolve<ISessionService>().SessionStartTime).TotalMilliseconds.ToString()}
                    };
            Logger.Trace("SetMainPage", p);
    
            if (foundone && Device.RuntimePlatform == Device.Android)
            {
                // Replacing an existing main page on Android waits 300 ms first; a first-time set
                // happens immediately.
                await Task.Delay(300);
            }

            Application.Current.MainPage = mainpage;
            doubleEventSupressor.Suppress();
                OnNavigated?.Invoke(true,IsSplit);
        }
    }
}
