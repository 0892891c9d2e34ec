/*
 * Starts the app and keeps its start-up state. The constructor registers services in the IOC
 * container, shows a blue loading page and then starts Initialize without awaiting it. Initialize
 * loads the shared static AppStats, sets the culture, subscribes to messages and fills in defaults
 * on the stats and user settings. It then builds AppNavigation and calls SetStartPage, which
 * replaces the loading page with either the welcome screen or the main navigation. OnSleep and
 * OnResume trigger a sync, and CheckFirstScreenOpened queues background jobs that run in
 * registration order.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

using FoodJournal.Controls;
using FoodJournal.Messages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FreshMvvm;

using FoodJournal.Interfaces;
using FoodJournal.Services;
using FoodJournal.PageModels;

using FoodJournal.BL.Monetization;
using FoodJournal.BL.Sync;
using FoodJournal.BL.Server;
using FoodJournal.BL.UserInteraction;
using FoodJournal.BL.Utils;
using FoodJournal.BL.Repositories;

using FoodJournal.Framework;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Performance;
using FoodJournal.Framework.Interfaces;

using FoodJournal.Database.V3;
using FoodJournal.BL.Pictures;
using FoodJournal.Helpers;
using FoodJournal.Database;
using FoodJournal.BL;
using Microsoft.AppCenter.Crashes;

namespace FoodJournal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// Shared stats record, assigned in Initialize from the repository. It stays null until
        /// then, and LoggedInUserChanged, InitStats and SetStartPage all read it.
        /// </summary>
        protected static AppStats AppStats;

        /// <summary>
        /// When SingleMilestone is non-empty at the time CheckFirstScreenOpened runs, a deferred
        /// action records it as a milestone event, with SingleMilestoneData as its data.
        /// </summary>
        public static string SingleMilestone, SingleMilestoneData;

        /// <summary>
        /// Created in Initialize only after InitStats has finished. The non-welcome branch of
        /// SetStartPage depends on it.
        /// </summary>
        public AppNavigation AppNavigation;

        /// <summary>
        /// Both properties resolve from the container on every access, so they fail until
        /// RegisterInterfaces has registered their types.
        /// </summary>
        protected static ISessionService Session => IOCContainer.Resolve<ISessionService>();
        protected static ILocalStorage Storage => IOCContainer.Resolve<ILocalStorage>();

        private IAppStatsRepository appStatsRepository;
        private IUserSettingsRepository userSettingsRepository;

        /// <summary>
        /// UseMenu, IsTablet and OnNavigated are only passed on to Initialize, which hands them to
        /// the AppNavigation constructor.
        /// </summary>
        public App(bool UseMenu, bool IsTablet, Action<bool, bool> OnNavigated = null)
        {
            BootPerformanceLog.RecordAction("App.ctor");

            // Must run before the Session calls just below, because Session is resolved through
            // the container.
            RegisterInterfaces();
            Session.SetUIThreadID();
            Session.RecordTrace("App.ctor");

            // Holds a count of one, so only one SetStartPage call can run at a time; concurrent
            // calls queue on WaitAsync.
            startPageSemaphore = new SemaphoreSlim(1, 1);
            appStatsRepository = IOCContainer.Resolve<IAppStatsRepository>();
            userSettingsRepository = IOCContainer.Resolve<IUserSettingsRepository>();

            // Loads the XAML resources first, because InitGlobalPlatformStyles reads
            // Resources["CommonFontSize"] from them.
            InitializeComponent();
            AddMenuPageTemplates();
            InitGlobalPlatformStyles();

            var loadingIndicator = new ActivityIndicatorView {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsRunning = true,
                IsVisible = true
            };
            loadingIndicator.Content.BackgroundColor = Color.Transparent;
            loadingIndicator.Content.VerticalOptions = LayoutOptions.CenterAndExpand;
            loadingIndicator.Content.HorizontalOptions = LayoutOptions.CenterAndExpand;

            // Placeholder page that stays on screen until SetStartPage assigns a real MainPage.
            MainPage = new ContentPage {
                BackgroundColor = Color.FromHex("#1776D0"),
                Content = loadingIndicator
            };
            // The returned task is not awaited, so the constructor returns while stats and
            // settings are still loading. The trace lines after it record the constructor's end,
            // not the end of initialization.
            Initialize(UseMenu, IsTablet, OnNavigated);
            Session.RecordTrace("App.ctor D");
            BootPerformanceLog.RecordAction("App.ctor D");
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            Session.RecordTrace("App.OnSleep");
            // Saves the session log and pushes a sync whenever the app goes to the background.
            Session.SaveLog();
            SyncService.Sync(true);
        }

        protected override void OnResume()
        {
            base.OnResume();
            Session.RecordTrace("App.OnResume");
            // Broadcasts AppResumed to subscribers before syncing again.
            NavigationMessage.Send(NavigationMessage.Message.AppResumed, null);
            SyncService.Sync(true);
        }

        protected void SubscribeMessages()
        {
            // Re-checks the start page when the logged-in user changes; the handler reads
            // AppStats, which Initialize has already loaded by this point.
            DataMessage.Subscribe(this, DataMessage.Message.LoggedInUserChanged, LoggedInUserChanged);
            VariationService.Instance.SubscribeMessages();
        }

        private void LoggedInUserChanged(DataMessage message)
        {
            Session.RecordTrace("App.LoggedInUserChanged");

            // Only reacts when the email is now empty and the welcome screen is not already
            // showing. SetStartPage then decides the page from OnboardingGoal. The returned task
            // is not awaited.
            if (String.IsNullOrEmpty(AppStats.LoggedInEmail) && !isOnWelcome)
            {
                SetStartPage();
            }
        }

        /// <summary>
        /// Each Style is added without a key, so it becomes an implicit style for exactly its
        /// target type. Entry, FJEntry and EntryWithDecimal therefore each get their own style, and
        /// the Entry style does not spill onto the derived types.
        /// </summary>
        protected void InitGlobalPlatformStyles()
        {
            var styleEntry = new Xamarin.Forms.Style(typeof(Xamarin.Forms.Entry));

            // iOS and UWP fix the Entry height at 34; Android instead gets a left margin of -4
            // further down.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                styleEntry.Setters.Add(new Setter {
                    Property = View.HeightRequestProperty,
                    Value = 34
                }); ;
            }

            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.UWP)
            {
                styleEntry.Setters.Add(new Setter {
                    Property = View.HeightRequestProperty,
                    Value = 34
                });
            }

            // The font size comes from the XAML resource, so a missing CommonFontSize key throws
            // here.
            styleEntry.Setters.Add(new Setter {
                Property = Xamarin.Forms.Entry.FontSizeProperty,
                Value = Resources["CommonFontSize"]
            });

            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                styleEntry.Setters.Add(new Setter {
                    Property = View.MarginProperty,
                    Value = new Thickness(-4, 0, 0, 0)
                });
            }

            styleEntry.Setters.Add(new Setter {
                Property = View.VerticalOptionsProperty,
                Value = LayoutOptions.Center
            });

            Application.Current.Resources.Add(styleEntry);

            // For FJEntry, Android gets a left margin of -4. Every other platform gets
            // Thickness(0, 5), which is 0 on the left and right and 5 on the top and bottom.
            styleEntry = new Xamarin.Forms.Style(typeof(FJEntry));
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                styleEntry.Setters.Add(new Setter
                {
                    Property = View.MarginProperty,
                    Value = new Thickness(-4, 0, 0, 0)
                });
            }
            else
            {
                styleEntry.Setters.Add(new Setter
                {
                    Property = View.MarginProperty,
                    Value = new Thickness(0, 5)
                });
            }

            Application.Current.Resources.Add(styleEntry);

            // Same rule as FJEntry, applied to EntryWithDecimal.
            styleEntry = new Xamarin.Forms.Style(typeof(EntryWithDecimal));
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                styleEntry.Setters.Add(new Setter
                {
                    Property = View.MarginProperty,
                    Value = new Thickness(-4, 0, 0, 0)
                });
            }
            else
            {
                styleEntry.Setters.Add(new Setter
                {
                    Property = View.MarginProperty,
                    Value = new Thickness(0, 5)
                });
            }

            Application.Current.Resources.Add(styleEntry);
        }

        /// <summary>
        /// Each lambda asks DependencyService for the platform implementation at the moment the
        /// interface is resolved, not at registration time.
        /// </summary>
        public static void RegisterDependencyServices()
        {
            IOCContainer.Register<IAdvertisementService>(() => DependencyService.Get<IAdvertisementService>());
            IOCContainer.Register<IImageTools>(() => DependencyService.Get<IImageTools>());
            IOCContainer.Register<IKeyboardUtil>(() => DependencyService.Get<IKeyboardUtil>());
            IOCContainer.Register<ILocalize>(() => DependencyService.Get<ILocalize>());
            IOCContainer.Register<INotificationService>(() => DependencyService.Get<INotificationService>());
            IOCContainer.Register<IPlatform>(() => DependencyService.Get<IPlatform>());
            IOCContainer.Register<IPlatformDimensions>(() => DependencyService.Get<IPlatformDimensions>());
            IOCContainer.Register<IRatingService>(() => DependencyService.Get<IRatingService>());
            IOCContainer.Register<IShareService>(() => DependencyService.Get<IShareService>());
            IOCContainer.Register<IStoreService>(() => DependencyService.Get<IStoreService>());
            IOCContainer.Register<ISystemPath>(() => DependencyService.Get<ISystemPath>());
            IOCContainer.Register<IVisionService>(() => DependencyService.Get<IVisionService>());
            IOCContainer.Register<ISpeechService>(() => DependencyService.Get<ISpeechService>());
        }

        public static void RegisterInterfaces()
        {
            // The flag makes repeat calls, such as a second App construction, return without
            // registering again.
            if (StaticSettings.InterfacesRegistered) return;

            IOCContainer.Register<IInternalization, InternationalizationService>();
            IOCContainer.Register<IDataRepository, DataRepository>();
            IOCContainer.Register<ILocalDb, LocalDb>();
            IOCContainer.Register<ILocalStorage, LocalStorage>();
            IOCContainer.Register<ISessionService, SessionService>();
            IOCContainer.Register<ICameraService, CameraService>();
            IOCContainer.Register<IMessageService, MessageService>();
            IOCContainer.Register<IAppStatsRepository, AppStatsRepository>();
            IOCContainer.Register<IUserSettingsRepository, UserSettingsRepository>();
            IOCContainer.Register<IMealRepository, MealRepository>();
            IOCContainer.Register<ISurveyService, SurveyService>();
            
            StaticSettings.InterfacesRegistered = true;
        }

        /// <summary>
        /// Brings the stats record and user settings up to date for this launch. Only the changed
        /// settings are saved, but the stats are saved on every launch.
        /// </summary>
        private async Task InitStats()
        {
            var stats = AppStats;
            var userSettings = await userSettingsRepository.GetUserSettings();
            var platform = IOCContainer.Resolve<IPlatform>();
            // A SessionCount of 0 marks the first launch. It creates the instance ID and install
            // data, and sets LastEmailDate one week ahead.
            if (stats.SessionCount == 0)
            {
                stats.AppInstanceID = Guid.NewGuid();
                stats.InstallDate = DateTime.Now;
                stats.InstallVersion = platform.AppVersion;
                stats.LastEmailDate = DateTime.Today.AddDays(7);
                stats.LastIndexRestore = DateTime.UtcNow;
                stats.MinLockedBottom = 1;
            }

            // Runs on every launch, so the first launch leaves SessionCount at 1.
            stats.SessionCount++;
            stats.SessionID = Guid.NewGuid();
            stats.CurrentVersion = platform.AppVersion;
            stats.Platform = platform.PlatformName;

            bool settingsSavingNeeded = false;
            // Null SelectedMeals is treated as brand-new settings: default meals, a goal of None
            // (which later sends the user to the welcome screen) and region-based units.
            if (userSettings.SelectedMeals == null)
            {
                userSettings.SelectedMeals = UserSettingsUtils.DefaultPeriods;
                userSettings.OnboardingGoal = OnboardingGoal.None; //Default = None
                SetDefaultUnits(userSettings);

                settingsSavingNeeded = true;
            }

            // An existing but empty meal list is refilled with the defaults, without touching the
            // goal or units.
            if (userSettings.SelectedMeals.Count == 0)
            {
                userSettings.SelectedMeals = UserSettingsUtils.DefaultPeriods;
                settingsSavingNeeded = true;
            }

            // Migrates settings that predate onboarding goals. Units are reset only when
            // IsRemindersRequested was still false, and setting it true stops that reset from
            // happening again.
            if (userSettings.OnboardingGoal == OnboardingGoal.NotOffered)  //Old setting, there was no goal
            {
                if (!userSettings.IsRemindersRequested) SetDefaultUnits(userSettings);

                userSettings.IsRemindersRequested = true;
                if (!String.IsNullOrEmpty(userSettings.GoalDescription))
                {
                    userSettings.OnboardingGoal = OnboardingGoal.Other;
                    userSettings.OnboardingGoalText = userSettings.GoalDescription;
                }
                else
                {
                    // With no GoalDescription the goal stays NotOffered, so this block runs again
                    // on each launch and only stores the localized text for NotOffered.
                    userSettings.OnboardingGoalText = LocalizationUtils.GetLocalizedText(userSettings.OnboardingGoal);
                }

                settingsSavingNeeded = true;
            }
            
            // Energy is Kj only if it was already stored that way; SetDefaultUnits sets Kcal in
            // both branches. Kj picks the metric nutrition list and KiloJoule, otherwise the
            // standard list and Calories, each with every goal starting at 0.
            if (userSettings.DailyGoals == null)
            {
                userSettings.DailyGoals = new System.Collections.Generic.List<DailyGoal>();
                var enableKJ = userSettings.EnergyUnit == EnergyUnit.Kj;

                var nutritionPointsList = enableKJ ?
                    UserSettingsUtils.DefaultNutritionItemsMetric : UserSettingsUtils.DefaultNutritionItemsStandard;

                foreach (var np in nutritionPointsList)
                {
                    userSettings.DailyGoals.Add(new DailyGoal { NutritionPoint = np, Goal = 0 });
                }

                userSettings.SelectedNutritionPoint = 
                    enableKJ ? NutritionPoint.KiloJoule : NutritionPoint.Calories;
                settingsSavingNeeded = true;
            }

            if (userSettings.Reminders == null)
            {
                userSettings.Reminders = UserSettingsUtils.DefaultReminders;
                settingsSavingNeeded = true;
            }
            
            // Turns an unset LastEmailDate into MaxValue. First-launch stats already have a date
            // one week ahead, so they skip this.
            if (stats.LastEmailDate == DateTime.MinValue) stats.LastEmailDate = DateTime.MaxValue;

            // Culture is re-read while it is empty or plain "en". Locale info longer than 50
            // characters is cut to 45 plus "...", which gives 48 characters.
            if (String.IsNullOrEmpty(stats.UICulture) || stats.UICulture == "en")
            {
                stats.UICulture = IOCContainer.Resolve<ILocalize>().GetCurrentCultureInfo().Name;
                stats.UICultureInfo = IOCContainer.Resolve<ILocalize>().GetLocaleInfo();
                if (stats.UICultureInfo.Length > 50) stats.UICultureInfo = stats.UICultureInfo.Substring(0, 45) + "...";
                if (stats.UICulture == "en" && !stats.UICultureInfo.StartsWith("en"))
                {
                    // Logs a request event with the locale text before its first comma when the UI
                    // runs in English but the device locale does not start with "en".
                    Session.RecordMilestoneEvent("UICultureRequest", 
                        stats.UICultureInfo.Split(new[] { ',' })[0], "");
                }
            }

            // Experiments numbered 100 to 199 without a price strategy are given "legacy".
            if (stats.Experiment >= 100 && stats.Experiment < 200 && stats.PriceStrategy == null)
            {
                stats.PriceStrategy = "legacy";
            }

            // Rebuilds the recent-food index for stats whose last restore is older than the fixed
            // cutoff. It records the time taken in milliseconds and the item count. New installs
            // set LastIndexRestore to UtcNow above, so they skip this.
            if (stats.LastIndexRestore < new DateTime(2018, 03, 31))
            {
                var startTime = DateTime.Now;

                int count = Storage.RebuildRecentFoodItems();

                Session.RecordMilestoneEvent(
                    "IndexRestore", DateTime.Now.Subtract(startTime).TotalMilliseconds.ToString(), count.ToString());
                stats.LastIndexRestore = DateTime.UtcNow;
            }

            // Zero means no seed yet. Random.Next returns a non-negative value, so a seed of 0
            // would simply be drawn again on the next launch.
            if (stats.LockSeed == 0)
            {
                Random rnd = new Random(); 
                stats.LockSeed = rnd.Next();
            }

            #region DB Version
            stats.AvailableDBVersion = 1;
            #endregion

            #region DB Culture
            // Worked out once per install. Any failure in the culture checks is only logged, and
            // DBCulture stays set.
            if (stats.DBCulture == null)
            {
                stats.DBCulture = FoodDatabase.GetDBCulture();
                try
                {
                    if (stats.DBCulture == "en" && 
                        !IOCContainer.Resolve<ILocalize>().GetCurrentCultureInfo().TwoLetterISOLanguageName.ToLower().StartsWith("en"))
                    {
                        Session.RecordMilestoneEvent("DBCultureRequest",
                                IOCContainer.Resolve<ILocalize>().GetCurrentCultureInfo().Name, CultureInfo.CurrentCulture.Name);
                    }                        

                    var decimalSeparator = CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
                    // Separators other than "." or "," are recorded as a milestone event together
                    // with the culture name.
                    if (decimalSeparator != "." && decimalSeparator != ",")
                    {
                        Session.RecordMilestoneEvent("NumberDecimalSeparator",
                            IOCContainer.Resolve<ILocalize>().GetCurrentCultureInfo().Name, decimalSeparator);
                    }
                }
                catch (Exception e) { Logger.Warning(e, "InitStats"); }                
            }
            #endregion

            // Derived again on every launch, so premium follows either flag.
            stats.IsPremium = stats.IsPaid || stats.IsUserPremium;
            if (stats.ClientSecret == Guid.Empty) stats.ClientSecret = Guid.NewGuid();
            // Without server settings the experiment is forced to -1 before the variation is
            // applied.
            if (stats.ServerSettingsID == null) stats.Experiment = -1;
            VariationService.Instance.ApplyVariation();

            // An exception stored by an earlier session is logged once, then cleared so it is not
            // reported again.
            if (stats.LastException != null)
            {
                Logger.Warning(new Exception("LastException:" + stats.LastException), "InitStats");
            }
            stats.LastException = null;

            // Asks App Center whether the previous session crashed and counts that crash.
            var hasCrashed = await Crashes.HasCrashedInLastSessionAsync();
            if (hasCrashed)
            {
                stats.CrashCount++;
            }

            await appStatsRepository.SaveAppStats();
            // Settings are written only when one of the steps above changed them.
            if (settingsSavingNeeded) await userSettingsRepository.SaveUserSettings();
        }

        public static void CheckFirstScreenOpened()
        {
            // Without a first boot log nothing is registered, so none of the deferred jobs below
            // are queued.
            var bootLog = BootPerformanceLog.FirstBootLog();
            if (bootLog == null) return;

            // Each job is registered by name, and the queue only starts once Start is called
            // below.
            DeferredAction.Register("BootLog", () => 
            {
                Session.RecordTrace("App.CheckFirstScreenOpened", "SaveTraceFile");
                Storage.SaveTraceFile($"Boot-{DateTime.Now}", bootLog);
            });

            DeferredAction.Register("UpdateServerSetting", 
                    () => { Session.RecordTrace("App.CheckFirstScreenOpened", "GetLatestServerSettings");
                        ServerSettingsService.GetLatestServerSettings(); });

            DeferredAction.Register("Start Session", () =>
            {
                Session.RecordTrace("App.CheckFirstScreenOpened", "StartSession");
                Session.StartSession();
            });

            // The reminder update is the only job here that records no trace.
            DeferredAction.Register("Update Reminders", () => ReminderService.UpdateReminders());

            if (!String.IsNullOrEmpty(SingleMilestone))
                DeferredAction.Register("Single Milestone", () => Session.RecordMilestoneEvent(
                    SingleMilestone, SingleMilestoneData, ""));

            DeferredAction.Register("Sync", () => { Session.RecordTrace("App.CheckFirstScreenOpened", "Sync");
                SyncService.Sync(true); });

            DeferredAction.Register("Start MoreFoods Service", () => {
                // This job asserts that it runs off the UI thread before it checks the more-foods
                // service.
                Session.AssertNotOnUIThread("CheckFirstScreenOpened");
                Session.RecordTrace("App.CheckFirstScreenOpened", "CheckSupported");
                MoreFoodService.CheckSupported(SiteRequester.MakeOne);
                }
            );

            DeferredAction.Start(); //must start it last to ensure the order

            // Runs straight after the queue is started, without waiting for its jobs.
            PictureService.Init();
        }

        /// <summary>
        /// Units default to metric if the region cannot be read or parsed, because isMetric starts
        /// as true and the catch only logs. For example, region "US" gives IsMetric false, which
        /// selects pounds, feet and inches, and ounces. Energy is Kcal in both cases.
        /// </summary>
        public static void SetDefaultUnits(UserSettings userSettings)
        {
            bool isMetric = true;
            string region = null;
            try
            {
                ILocalize localize = IOCContainer.Resolve<ILocalize>();
                region = localize.GetCurrentRegion();
                var regionInfo = new RegionInfo(region);
                isMetric = regionInfo.IsMetric;
            }
            catch (Exception e)
            {
                Logger.Warning(e, "region", region, "SetDefaultUnits");
            }

            userSettings.WeightUnit = isMetric ? WeightUnit.Kilogram : WeightUnit.Pounds;
            userSettings.HeightUnit = isMetric ? HeightUnit.Centimeter : HeightUnit.FeetAndInches;
            userSettings.EnergyUnit = isMetric ? EnergyUnit.Kcal : EnergyUnit.Kcal;
            userSettings.PortionSizeUnit = isMetric ? PortionSizeUnit.Gram : PortionSizeUnit.Ounces;
        }

        private static void SetCulture()
        {
            // The resource culture and locale are only set on iOS and Android; other platforms
            // keep their current culture.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                System.Globalization.CultureInfo ci = IOCContainer.Resolve<ILocalize>().GetCurrentCultureInfo();

                FoodJournal.Resources.AppResources.Culture = ci;
                IOCContainer.Resolve<ILocalize>().SetLocale(ci);
            }
            // Runs on every platform so that reminder texts and nutrition labels use whichever
            // resource culture is active.
            InitResources();
        }

        public static void InitResources()
        {
            ReminderService.ReminderTitle = FoodJournal.Resources.AppResources.ReminderTitle;
            ReminderService.ReminderContent = FoodJournal.Resources.AppResources.ReminderContent;
            foreach (var entry in NutritionPoint.All)
            {
                // Each label is looked up under the key "NutritionPoint_" followed by the entry's
                // Name.
                entry.LocalizedText = LocalizationUtils.GetLocalizedText("NutritionPoint_" + entry.Name, "initresources");
            }
        }

        private SemaphoreSlim startPageSemaphore;
        /// <summary>
        /// True while the welcome screen is the current page. It stops a repeat SetStartPage from
        /// rebuilding it and stops LoggedInUserChanged from calling SetStartPage.
        /// </summary>
        private bool isOnWelcome = false;

        public async Task SetStartPage()
        {
            // Loading the settings inside the semaphore means each call sees the goal as saved by
            // the call before it.
            await startPageSemaphore.WaitAsync();
            var userSettings = await userSettingsRepository.GetUserSettings();

            // A goal of None is treated as "onboarding not finished" and sends the user
            // to the welcome screen; any other goal opens the main navigation.
            if (userSettings.OnboardingGoal == OnboardingGoal.None)
            {
                if (!isOnWelcome)
                {
                    // The flag is set before the page is built, so a second call that is waiting
                    // on the semaphore sees it and returns without a new welcome page.
                    isOnWelcome = true;
                    Session.RecordMilestoneEvent("Welcome", "", "");
                    var page = FreshPageModelResolver.ResolvePageModel<WelcomePageModel>();
                    var container = new SafeNavigationContainer(page, "Welcome");
                    Application.Current.MainPage = container;
                    AppStats.LastOnboardingScreen = "Welcome";
                    await appStatsRepository.SaveAppStats();
                    // Reports false for both flags to the callback passed to the constructor.
                    AppNavigation.OnNavigated?.Invoke(false, false);
                }
            }
            else
            {
                // Delegates to AppNavigation, which must exist by now; Initialize creates it
                // before its first call. The flag is cleared so a later logout can show the
                // welcome screen again.
                AppNavigation.SetStartPage();
                isOnWelcome = false;
            }

            startPageSemaphore.Release();
        }

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            base.OnAppLinkRequestReceived(uri);
        }

        /// <summary>
        /// Order matters here. Stats must be loaded before InitStats and before the login handler
        /// can read them. Culture comes before InitStats, which stores culture names. Navigation
        /// must exist before SetStartPage.
        /// </summary>
        private async Task Initialize(bool UseMenu, bool IsTablet, Action<bool, bool> OnNavigated)
        {
            Session.RecordTrace("App.Initialize");

            // Assigns the shared static used by the message handler and by SetStartPage.
            AppStats = await appStatsRepository.GetAppStats();

            SetCulture();

            SubscribeMessages();
            // User settings are completed and saved here before SetStartPage reads the onboarding
            // goal.
            await InitStats();

            AppNavigation = new AppNavigation(UseMenu, IsTablet, OnNavigated);
            
            await SetStartPage();                   
        }
    }
}
