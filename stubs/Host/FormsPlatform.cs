// Xamarin.Forms platform stand-in for the desktop host: a main-thread loop, timers, named sizes, alerts and page appearing.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FoodJournal.Host
{
    /// <summary>
    /// Runs a single-threaded main loop: every piece of main-thread work goes into one queue, and
    /// the thread that called Init drains it in RunPending and RunUntil. The installed
    /// SynchronizationContext posts into that queue, so awaits resume on the loop. Timers and the
    /// animation ticker fire on thread-pool timers but run their callbacks through the queue. After
    /// LoadApplication, each change to the page tree queues one pass that sends Disappearing to
    /// pages that left and Appearing to the pages still shown.
    /// </summary>
    public static class FormsPlatform
    {
        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        static readonly SemaphoreSlim queued = new SemaphoreSlim(0);
        static readonly LoopContext context = new LoopContext();
        static int mainThread;
        static bool initialized;
        static Application loaded;
        static bool showQueued;
        static List<Page> shown = new List<Page>();

        /// <summary>
        /// Alerts the app has shown, in order; the user's answer is given with SetResult.
        /// </summary>
        public static readonly List<AlertArguments> Alerts = new List<AlertArguments>();
        public static readonly List<Uri> OpenedUris = new List<Uri>();

        /// <summary>
        /// Makes the calling thread the main thread (it runs the queued work in RunPending/RunUntil).
        /// </summary>
        public static void Init()
        {
            mainThread = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(context);
            if (initialized)
                return;
            initialized = true;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            MessagingCenter.Subscribe<Page, AlertArguments>(Alerts, Page.AlertSignalName, (page, alert) => BeginInvokeOnMainThread(() =>
            {
                Console.WriteLine($"alert: {alert.Title} | {alert.Message} [{alert.Accept}] [{alert.Cancel}]");
                Alerts.Add(alert);
            }));
        }

        /// <summary>
        /// Does the renderers' part for the app's pages: the pages on screen get IsPlatformEnabled and
        /// Appearing, the pages that leave the screen get Disappearing.
        /// </summary>
        public static void LoadApplication(Application app)
        {
            loaded = app;
            app.DescendantAdded += (s, e) => QueueShowPages();
            app.DescendantRemoved += (s, e) => QueueShowPages();
            app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) QueueShowPages(); };
            QueueShowPages();
        }

        static void QueueShowPages()
        {
            if (showQueued)
                return;
            showQueued = true;
            BeginInvokeOnMainThread(ShowPages);
        }

        static void ShowPages()
        {
            showQueued = false;
            var visible = new List<Page>();
            CollectVisible(loaded.MainPage, visible);
            foreach (var page in shown)
            {
                if (!visible.Contains(page))
                    page.SendDisappearing();
            }
            foreach (var page in visible)
            {
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }
            shown = visible;
        }

        static void CollectVisible(Page page, List<Page> visible)
        {
            if (page == null)
                return;
            visible.Add(page);
            if (page is FlyoutPage flyout)
            {
                CollectVisible(flyout.Flyout, visible);
                CollectVisible(flyout.Detail, visible);
            }
            else if (page is IPageContainer<Page> container)
            {
                CollectVisible(container.CurrentPage, visible);
            }
        }

        public static void BeginInvokeOnMainThread(Action action)
        {
            queue.Enqueue(action);
            queued.Release();
        }

        /// <summary>
        /// Runs the work queued for the main thread so far, and what that work queues; returns how many ran.
        /// </summary>
        public static int RunPending()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            int count = 0;
            try
            {
                while (queue.TryDequeue(out var action))
                {
                    queued.Wait(0);
                    action();
                    count++;
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            return count;
        }

        /// <summary>
        /// Runs the main loop until done() holds or the timeout passes; returns done().
        /// </summary>
        public static bool RunUntil(Func<bool> done, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                RunPending();
                if (done())
                    return true;
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                    return false;
                queued.Wait(left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
            }
        }

        class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => BeginInvokeOnMainThread(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Environment.CurrentManagedThreadId == mainThread)
                    d(state);
                else
                    Device.InvokeOnMainThreadAsync(() => d(state)).Wait();
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => Environment.CurrentManagedThreadId != mainThread;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// The theme is always Light here, whereas Xamarin.Forms on Android reads the device's
            /// night-mode setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => FormsPlatform.BeginInvokeOnMainThread(action);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => BeginInvokeOnMainThread(() =>
                {
                    if (callback())
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        timer.Dispose();
                }), null, interval, Timeout.InfiniteTimeSpan);
            }

            public Ticker CreateTicker() => new LoopTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small:
                    case NamedSize.Caption: return 12;
                    case NamedSize.Medium:
                    case NamedSize.Body:
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Large:
                    case NamedSize.Title: return 22;
                    case NamedSize.Header: return 14;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

            /// <summary>
            /// This throws here, whereas Android's platform services return an isolated-storage
            /// file for the app.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            /// <summary>
            /// The address is recorded instead of opened, whereas Android hands it to an app that
            /// can view it.
            /// </summary>
            public void OpenUriAction(Uri uri)
            {
                Console.WriteLine($"open uri: {uri}");
                OpenedUris.Add(uri);
            }

            public void QuitApplication() { }

            /// <summary>
            /// Every view measures as zero size here, whereas on Android the native view is
            /// measured against the constraints.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
        }

        class LoopTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer() => timer = new Timer(_ => BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        class HostDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
