// The device's part that the Android head would register for App.RegisterDependencyServices: folders, culture, platform facts,
// and stand-ins for the store (unpaid), ads (none), notifications, rating, sharing, images, keyboard, speech and vision.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Models;
using FoodJournal.Interfaces;
using Xamarin.Forms;

namespace FoodJournal.Host
{
    public static class DeviceServices
    {
        /// <summary>
        /// Registers every platform service in DependencyService, with the app's folders under dataRoot.
        /// </summary>
        public static void Register(string dataRoot)
        {
            SystemPath.Root = Path.GetFullPath(dataRoot);
            DependencyService.Register<ISystemPath, SystemPath>();
            DependencyService.Register<ILocalize, Localize>();
            DependencyService.Register<IPlatform, HostPlatform>();
            DependencyService.Register<IPlatformDimensions, PlatformDimensions>();
            DependencyService.Register<IStoreService, StoreService>();
            DependencyService.Register<IAdvertisementService, AdvertisementService>();
            DependencyService.Register<INotificationService, NotificationService>();
            DependencyService.Register<IRatingService, RatingService>();
            DependencyService.Register<IShareService, ShareService>();
            DependencyService.Register<IImageTools, ImageTools>();
            DependencyService.Register<IKeyboardUtil, KeyboardUtil>();
            DependencyService.Register<ISpeechService, SpeechService>();
            DependencyService.Register<IVisionService, VisionService>();
            DependencyService.Register<ITextMeasureService, TextMeasureService>();
        }
    }

    public class SystemPath : ISystemPath
    {
        public static string Root;

        static string Folder(string name)
        {
            var path = Path.Combine(Root, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public string GetDataFolder() => Folder("Data");
        public string GetPictureFolder() => Folder("Pictures");
        public string GetThumbnailFolder() => Folder("Thumbnails");
        public string GetCacheFolder() => Folder("Cache");
        public string GetFoodDBFolder() => Folder("Foods");
    }

    public class Localize : ILocalize
    {
        public string GetLocaleInfo() => CultureInfo.CurrentUICulture.Name;
        public string GetCurrentRegion() => new RegionInfo(CultureInfo.CreateSpecificCulture(GetCurrentCultureInfo().Name).Name).Name;
        /// <summary>
        /// The machine's culture; a device always has a named one, so the invariant culture counts as English.
        /// </summary>
        public CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentUICulture.Name == "" ? CultureInfo.GetCultureInfo("en") : CultureInfo.CurrentUICulture;
        public void SetLocale(CultureInfo ci)
        {
            CultureInfo.CurrentCulture = ci;
            CultureInfo.CurrentUICulture = ci;
        }
    }

    public class HostPlatform : IPlatform
    {
        public string AppName => "FoodJournal";
        public string AppVersion => typeof(App).Assembly.GetName().Version.ToString();
        public string UniqueUserID => Environment.MachineName;
        public string PlatformName => Device.RuntimePlatform;
        public string VisionPlatform => "host";
        public string EmailIdentifier => null;
    }

    public class PlatformDimensions : IPlatformDimensions
    {
        public int GetStatusBarMargin() => 0;
    }

    /// <summary>
    /// An app store that offers no products, owns nothing and refuses every purchase. Only a test may set an owned product.
    /// </summary>
    public class StoreService : IStoreService
    {
        public static readonly List<StoreProduct> Owned = new List<StoreProduct>();

        public bool IsStoreAvailable => true;

        public void GetProducts(List<string> PermanentProductIDs, List<string> SubscriptionProductIDs, Action<List<StoreProduct>> callbackAvailableProducts, Action<StoreProduct> callbackPurchasedProduct)
        {
            callbackAvailableProducts(new List<StoreProduct>());
            foreach (var product in Owned.ToList())
                callbackPurchasedProduct(product);
        }

        public void StartPurchase(string ProductID, Action<StoreProduct> callbackPurchasedProduct, Action<bool, string> callbackPurchaseFailed)
        {
            callbackPurchaseFailed(false, "No store on this machine");
        }

        public void StartRestore(Action<StoreProduct> callbackPurchasedProduct)
        {
            foreach (var product in Owned.ToList())
                callbackPurchasedProduct(product);
        }

        public void ManageSubscriptions()
        {
        }
    }

    /// <summary>
    /// No ad network here: no ad is ever available.
    /// </summary>
    public class AdvertisementService : IAdvertisementService
    {
        public bool IsSupported() => false;
        public void RequestInterstitial(bool forunlock) { }
        public void ShowInterstitial(bool forunlock, Action callbackShowingAd) { }
        public void RequestRewardedVideo(Action callbackVideoLoaded) { }
        public void ShowRewardedVideo(Action<int> callbackRewardEarned, Action callbackVideoClosed, Action callbackVideoNotAvailable) => callbackVideoNotAvailable();
        public void Disable() { }
    }

    /// <summary>
    /// Records the reminders the app schedules instead of posting system notifications.
    /// </summary>
    public class NotificationService : INotificationService
    {
        public static readonly List<(DateTime time, int id, string title, string message)> Scheduled = new List<(DateTime, int, string, string)>();

        public void RequestPlatformNotifications() { }
        public void AddReminder(DateTime firstTime, int id, string title, string message) => Scheduled.Add((firstTime, id, title, message));
        public void CancelAll() => Scheduled.Clear();
    }

    public class RatingService : IRatingService
    {
        public bool HasNativeRatingPrompt => false;
        public void ShowNativeRatingPrompt() { }
        public void NavigateToRatingPage() => Device.OpenUri(new Uri("https://www.journal-app.example/rate"));
    }

    public class ShareService : IShareService
    {
        public static string LastMessage;
        public void StartShareActivity(string Title, string PlainMessage, string HtmlMessage) => LastMessage = PlainMessage;
    }

    /// <summary>
    /// No image codec here: a resize keeps the picture as it is.
    /// </summary>
    public class ImageTools : IImageTools
    {
        public Task<bool> ResizeImage(string infilename, float mindimention, string outfilename, float compression)
        {
            File.Copy(infilename, outfilename, true);
            return Task.FromResult(true);
        }
    }

    public class KeyboardUtil : IKeyboardUtil
    {
        public void Hide() { }
    }

    /// <summary>
    /// No microphone here: Heard holds what the "user" says next (set by a test); otherwise nothing is recognised.
    /// </summary>
    public class SpeechService : ISpeechService
    {
        public static string Heard;
        public bool Supported => Heard != null;
        public void RecognizeOne(Action<string> ReturnAction)
        {
            var text = Heard;
            Heard = null;
            Device.BeginInvokeOnMainThread(() => ReturnAction(text));
        }
    }

    /// <summary>
    /// No vision model runs here: a frame is taken to show the labels whose names its bytes contain.
    /// </summary>
    public class VisionService : IVisionService
    {
        List<string> labels = new List<string>();

        public bool ReadModels(List<string> labels, List<byte[]> models)
        {
            this.labels = labels.SelectMany(l => l.Split('\n')).Where(l => l.Length > 0).ToList();
            return this.labels.Count > 0 && models.Count > 0;
        }

        public void Predict(byte[] image, Action<IEnumerable<(string label, float prob)>> reportresult)
        {
            var seen = Encoding.UTF8.GetString(image);
            reportresult(labels.Select(l => (l, seen.Contains(l) ? 0.9f : 0.01f)).OrderByDescending(p => p.Item2).ToList());
        }
    }

    /// <summary>
    /// Wrapped text height, estimated from an average character width of half the font size.
    /// </summary>
    public class TextMeasureService : ITextMeasureService
    {
        public double MeasureTextHeight(string Text, double Width, double FontSize)
        {
            var perLine = Math.Max(1, (int)(Math.Max(Width, 1) / (FontSize * 0.5)));
            var lines = (Text ?? "").Split('\n').Sum(s => Math.Max(1, (s.Length + perLine - 1) / perLine));
            return lines * FontSize * 1.2;
        }
    }
}
