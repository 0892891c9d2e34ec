/*
 * Decides how the app reacts when a user reaches a paid feature: a free-trial alert, an ad, the
 * About page, a direct store purchase, or one of two purchase popups. ShowLockActionResponse
 * dispatches on AppStats.CurrentLockResponse and hands off to ShowStartFreeTrialDialog or
 * ShowPaymentPopup, which may start a purchase through StoreInfo.Instance. Services are resolved
 * from IOCContainer on each access, and ShowPaymentPopup stores the calling page in the static
 * LastContainerPage.
 */
using FoodJournal.BL.Store;
using FoodJournal.BL.UserInteraction;
using FoodJournal.Controls;
using FoodJournal.Extensions;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Models;
using FoodJournal.Messages;
using FoodJournal.PageModels;
using FoodJournal.PageModels.Base;
using FoodJournal.Resources;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FoodJournal.Helpers
{
    public class PaymentPopup
    {
        /// <summary>
        /// Cutoff for the iOS override in ShowLockActionResponse; the check compares the local date
        /// and includes this day.
        /// </summary>
        public static DateTime straightToStoreExpiration = new DateTime(2019, 2, 18);
        public static string Blue = "Blue";
        public static string Nice = "Nice";
        /// <summary>
        /// Overwritten by each ShowPaymentPopup call that passes its paid check, before any
        /// purchase or popup starts.
        /// </summary>
        public static BasePageModel LastContainerPage;

        /// <summary>
        /// Each access resolves again; nothing is cached here.
        /// </summary>
        protected static ISessionService Session => IOCContainer.Resolve<ISessionService>();
        protected static ILocalStorage Storage => IOCContainer.Resolve<ILocalStorage>();
        protected static UserSettings UserSettings => Storage.UserSettings;
        protected static AppStats AppStats => Storage.AppStats;


        public static async Task ShowStartFreeTrialDialog(BasePageModel page, string Source, bool ToPaymentPopup)
        {
            var store = StoreInfo.Instance;
            // The alert is offered only when the store grants free days and no subscription expiry
            // has been recorded.
            if (store.DaysFree > 0 &&
                !AppStats.SubscriptionExpiresUTC.HasValue)
            {
                // If building the text fails, the alert still shows with an empty message.
                string message = "";
                try
                {
                    var days = string.Format(AppResources.subscription_xdayfree, store.DaysFree);
                    var price = store.ProductLocalPrice(store.SingleProductID(0));
                    var pricePerMonth = PaidFoodItemPopupPageModel.PerMonthPrice(store.Product1Class, price);
                    var perMonth = string.Format(AppResources.subscription_xpermonth, pricePerMonth);
                    // Combines the free-days phrase with a monthly price derived from the first
                    // single product's local price.
                    message = string.Format(AppResources.subscription_firstxtheny, days, perMonth);
                }
                catch (Exception ex)
                {
                    Session.RecordMilestoneEvent("StartFreeTrial", "MessageFailed", "");
                    Logger.Warning(ex, "ShowStartFreeTrialDialog");
                }

                var response = await page.DisplayAlert(AppResources.StartFreeTrail, message, AppResources.Yes, AppResources.No);
                if (response)
                {
                    Session.RecordMilestoneEvent("StartFreeTrial", "Accepted", "");
                    StoreInfo.Instance.RefreshAvailableProducts();
                    store.StartPurchase(store.SingleProductID(0));
                    return;
                }
                Session.RecordMilestoneEvent("StartFreeTrial", "Declined", "");
                return;
            }
            // Reaching this point with DaysFree above zero means an expiry already exists, hence
            // the Reactivate label; with no free days the label is ToAbout.
            Session.RecordMilestoneEvent("StartFreeTrial",
                $"ToPaymentPopup:{ToPaymentPopup}",
                store.DaysFree > 0
                ? "ToAboutOfferReactivate"
                : "ToAbout"
            );
            if (ToPaymentPopup)
            {
                ShowPaymentPopup(page, false, Source, true);
            }
            else
            {
                NavigationMessage.Send(NavigationMessage.Message.NavigateToAbout, AppNavigation.AboutMenu);
            }
        }

        public static async void ShowLockActionResponse(BasePageModel page, string Source, Action OnApproved)
        {
            // On iOS, up to and including the cutoff date, any positive response is overwritten
            // with 4 in AppStats before the switch reads it.
            if (AppStats.CurrentLockResponse > 0 && Device.RuntimePlatform == "iOS")
            {
                if (DateTime.Now.Date <= straightToStoreExpiration)
                {
                    AppStats.CurrentLockResponse = 4;
                }
            }

            // Only ShowAd, ViewAd and None lead to OnApproved. ShowAd calls it right after the
            // interstitial, and ViewAd passes it to the rewarded video. The other listed cases
            // never call it, and any unlisted value throws.
            switch (AppStats.CurrentLockResponse)
            {
                case LockResponse.Purchase:
                    ShowPaymentPopup(page, false, Source, true);
                    break;
                case LockResponse.ShowAd:
                    InterstitialAdsService.Instance.ShowInterstitial(true);
                    OnApproved();
                    break;
                case LockResponse.ViewAd:
                    InterstitialAdsService.Instance.ShowRewardedVideo(OnApproved);
                    break;
                case LockResponse.Info:
                    NavigationMessage.Send(NavigationMessage.Message.NavigateToAbout, AppNavigation.AboutMenu);
                    break;
                case LockResponse.OfferFreeTrial:
                    await ShowStartFreeTrialDialog(page, Source, false);
                    break;
                case LockResponse.None:
                    OnApproved();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Same as the full overload with no restore option and with straight-to-store allowed.
        /// </summary>
        public static void ShowPaymentPopup(BasePageModel page, string Source)
        {
            ShowPaymentPopup(page, false, Source, true);
        }

        public static void BuyPermanent()
        {
            // Both early returns record an invalid-request event and start nothing.
            if (AppStats.IsPremium)
            {
                Session.RecordMilestoneEvent("Invalid Popup Request", "BuyPermanent.IsPremium");
                return;
            }

            IOCContainer.Resolve<IKeyboardUtil>().Hide();
            var store = StoreInfo.Instance;
            if (!store.HasProductPermanent)
            {
                Session.RecordMilestoneEvent("Invalid Popup Request", "BuyPermanent.HasProductPermanent");
                return;
            }
            int sale = store.CurrentSale();
            StoreInfo.Instance.RefreshAvailableProducts();
            store.StartPurchase(store.ProductPermanent);
        }

        public static void ShowPaymentPopup(BasePageModel page, bool ShowRestore, string Source, bool SupportStraightToStore)
        {
            // A paid user gets through only when ShowRestore is set.
            if (AppStats.IsPaid && !ShowRestore)
            {
                Session.RecordMilestoneEvent("Invalid Popup Request", "ShowPaymentPopup.IsPremium");
                return;
            }

            IOCContainer.Resolve<IKeyboardUtil>().Hide();
            LastContainerPage = page;
            var store = StoreInfo.Instance;

            int sale = store.CurrentSale();
            // With no running sale, and with both the caller and the store allowing it, the popup
            // is skipped and the first single product is bought directly. For example, sale 0 with
            // both flags true buys at once, while any nonzero sale falls through to the popup.
            if (sale == 0 && SupportStraightToStore && store.SupportStraightToStore)
            {
                StoreInfo.Instance.RefreshAvailableProducts();
                store.StartPurchase(store.SingleProductID(0));
                return;
            }

            Session.RecordMilestoneEvent("BuyNowOpened", Source, $"{AppStats.PriceSkus} {sale} {store.SupportWeekPrice}");
            BasePageModel PopupPageModel;
            // Single-product mode with a week price uses PaidFoodItemPopup; every other case uses
            // BuyNowPageModel with PaidFoodItemNicePopup. Both models receive ShowRestore and the
            // calling page.
            if (store.IsSingleProductMode && (store.SupportWeekPrice))
            {
                PopupPageModel = new PaidFoodItemPopupPageModel(ShowRestore, page);
                page.CoreMethods.ShowPopup<PaidFoodItemPopup>(page, PopupPageModel, null);
            }
            else
            {
                PopupPageModel = new BuyNowPageModel(ShowRestore, page);
                page.CoreMethods.ShowPopup<PaidFoodItemNicePopup>(page, PopupPageModel, null);
            }
        }
    }
}
