// Desktop host standing in for the Android head: does what MainActivity would, then runs the main-thread loop and shows where the app landed.
using System;
using System.IO;
using System.Linq;
using FoodJournal.BL.Server;
using FoodJournal.Database.Packer;
using FoodJournal.Database.V3;
using FoodJournal.Database.Vision;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Performance;
using FoodJournal.Server;
using FoodJournal.Services;
using Xamarin.Forms;

namespace FoodJournal.Host
{
    public static class Program
    {
        /// <summary>
        /// Arguments: --data &lt;folder&gt; (or FOODJOURNAL_DATA), --server &lt;base address&gt; (or FOODJOURNAL_SERVER; otherwise the
        /// local server stand-in is started), --no-menu, --tablet, --seconds &lt;how long to run after the first screen&gt;.
        /// </summary>
        public static void Main(string[] args)
        {
            string Arg(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
            var data = Arg("--data") ?? Environment.GetEnvironmentVariable("FOODJOURNAL_DATA") ?? "foodjournal-data";
            var server = Arg("--server") ?? Environment.GetEnvironmentVariable("FOODJOURNAL_SERVER");
            LocalServer localServer = null;
            if (server == null)
                server = (localServer = new LocalServer(Path.Combine(Path.GetFullPath(data), "server"))).BaseAddress;

            var app = Start(data, server, !args.Contains("--no-menu"), args.Contains("--tablet"));
            FormsPlatform.RunUntil(() => !IsLoading(app), TimeSpan.FromSeconds(30));
            FormsPlatform.RunUntil(() => false, TimeSpan.FromSeconds(double.Parse(Arg("--seconds") ?? "2")));
            Console.WriteLine(Describe(app));
            localServer?.Dispose();
        }

        /// <summary>
        /// MainActivity's part: platform, log sink, boot log, platform services, the shipped databases in an empty data
        /// folder, the server address, then the app itself.
        /// </summary>
        public static App Start(string dataRoot, string serverAddress, bool useMenu, bool isTablet)
        {
            FormsPlatform.Init();
            LogSink.Assign();
            BootPerformanceLog.Start();
            BootPerformanceLog.SetUIThreadID();
            DeviceServices.Register(dataRoot);
            App.RegisterDependencyServices();
            ServerCall.BaseAddress = serverAddress;

            var foods = IOCContainer.Resolve<ISystemPath>().GetFoodDBFolder();
            if (!Directory.EnumerateFiles(foods).Any())
            {
                var db = FoodDatabase.GetDBCulture();
                DataPacker.WriteFoodDatabase(Path.Combine(AppContext.BaseDirectory, "data", "fooddb.txt"), foods, db);
                // An install ships the short database; the full one is downloaded for premium users.
                File.Delete(Path.Combine(foods, FoodDatabase.GetDBFilename(true, db) + ".mdb"));
                DataPacker.WriteVisionDatabase(Path.Combine(AppContext.BaseDirectory, "data", "visiondb.txt"), foods, db, IOCContainer.Resolve<IPlatform>().VisionPlatform);
            }

            var app = new App(useMenu, isTablet);
            FormsPlatform.LoadApplication(app);
            return app;
        }

        public static bool IsLoading(App app) => app.MainPage is ContentPage page && page.Content is Controls.ActivityIndicatorView;

        /// <summary>
        /// The page the user sees (type and title) and the menu the app offers.
        /// </summary>
        public static string Describe(App app)
        {
            var page = app.MainPage;
            while (true)
            {
                if (page is MasterDetailPage md) page = md.Detail;
                else if (page is NavigationPage nav) page = nav.CurrentPage;
                else break;
            }
            var menu = app.MainPage is MasterDetailPage ? string.Join(", ", AppNavigation.AllMenuItems.Select(m => m.Caption)) : "none";
            return $"page: {page?.GetType().Name} \"{page?.Title}\"\nmenu: {menu}";
        }
    }
}
