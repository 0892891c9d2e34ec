using System;
using System.IO;
using System.Linq;
using FoodJournal.BL.Utils;
using FoodJournal.Database;
using FoodJournal.Framework;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Models;
using FoodJournal.Host;
using Program = FoodJournal.Host.Program;
using FoodJournal.Server;
using FreshMvvm;
using Xamarin.Forms;

namespace FoodJournal.Tests
{
    /// <summary>
    /// Starts the app as the host does, on the host's stand-ins, in a fresh data folder, with the local server stand-in.
    /// </summary>
    public sealed class TestApp : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "fj-" + Guid.NewGuid().ToString("N"));
        public readonly LocalServer Server;
        public App App;

        public TestApp(bool onboarded = true, bool withServer = true)
        {
            FormsPlatform.Init();
            Server = withServer ? new LocalServer(Path.Combine(Folder, "server")) : null;
            if (onboarded)
            {
                DeviceServices.Register(Folder);
                App.RegisterDependencyServices();
                new LocalDb().WriteDataContract("Settings", "UserSettings", "All", new UserSettings { OnboardingGoal = OnboardingGoal.JustCurious, SelectedMeals = UserSettingsUtils.DefaultPeriods });
            }
            // Apps of earlier tests would still act on sign-in messages and menu choices.
            if (Application.Current is App previous)
                FoodJournal.Messages.DataMessage.Unsubscribe(previous, FoodJournal.Messages.DataMessage.Message.LoggedInUserChanged);
            StaticSettings.InterfacesRegistered = false;
            AppNavigation.doubleEventSupressor = new FoodJournal.Framework.Utils.DoubleEventSupressor(500);
            typeof(FoodJournal.PageModels.Base.BasePageModel).GetField("lastPushed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new FoodJournal.Framework.Utils.DoubleEventSupressor(500));
            App = Program.Start(Folder, Server?.BaseAddress ?? "http://127.0.0.1:9", true, false);
            GC.Collect();
            Assert(RunUntil(() => !Program.IsLoading(App), 30), "the app did not leave its loading page\n" + Exceptions);
        }

        public static bool RunUntil(Func<bool> done, double seconds = 10) => FormsPlatform.RunUntil(done, TimeSpan.FromSeconds(seconds));

        public static void Run(double seconds = 0.3) => FormsPlatform.RunUntil(() => false, TimeSpan.FromSeconds(seconds));

        /// <summary>
        /// The page on screen: the top of the navigation stack inside the flyout's detail.
        /// </summary>
        public Page CurrentPage
        {
            get
            {
                var page = App.MainPage;
                while (true)
                {
                    if (page is MasterDetailPage md) page = md.Detail;
                    else if (page is NavigationPage nav) page = nav.CurrentPage;
                    else return page;
                }
            }
        }

        public T PageModel<T>() where T : FreshBasePageModel
        {
            Assert(RunUntil(() => CurrentPage?.BindingContext is T), $"{typeof(T).Name} is not on screen but {CurrentPage?.BindingContext?.GetType().Name}");
            return (T)CurrentPage.BindingContext;
        }

        /// <summary>
        /// What the app reported through Logger to the server stand-in.
        /// </summary>
        public string Exceptions => File.Exists(Path.Combine(Folder, "server", "exceptions.log")) ? File.ReadAllText(Path.Combine(Folder, "server", "exceptions.log")) : "";

        /// <summary>
        /// Chooses a menu item as the user would; a choice the app drops within its 500 ms double-tap guard is made again.
        /// </summary>
        public T OpenMenu<T>(int item) where T : FreshBasePageModel
        {
            for (int i = 0; i < 3 && !(CurrentPage.BindingContext is T); i++)
            {
                Run(0.6);
                FoodJournal.Messages.NavigationMessage.Send(FoodJournal.Messages.NavigationMessage.Message.SelectMenuItem, AppNavigation.AllMenuItems[item]);
                RunUntil(() => CurrentPage.BindingContext is T, 3);
            }
            return PageModel<T>();
        }

        public static ILocalStorage Storage => IOCContainer.Resolve<ILocalStorage>();

        static void Assert(bool ok, string message)
        {
            if (!ok) throw new Xunit.Sdk.XunitException(message);
        }

        public void Dispose()
        {
            Server?.Dispose();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
