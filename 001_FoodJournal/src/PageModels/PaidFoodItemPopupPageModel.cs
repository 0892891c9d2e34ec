/*
 * Backs a subscription purchase popup. It reads prices from the StoreInfo singleton, turns them
 * into per-week display strings, and starts a purchase or restore when the user asks. The
 * constructor fills the bindings from whatever the store already holds, then asks the store to
 * refresh its products; the AvailableProductsChanged message re-runs UpdateBindings when they
 * arrive. The connected flag records whether a price has come in since construction. If Subscribe
 * is pressed before the store is available, the product is kept in pendingPurchase and started on
 * the next binding update, and a three-second wait closes the popup with an alert if no prices
 * arrive in that time.
 */
using System;
using System.Windows.Input;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Models;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.Resources;
using FoodJournal.BL.Store;
using FoodJournal.BL.Server;
using FoodJournal.Extensions;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace FoodJournal.PageModels
{
    public class PaidFoodItemPopupPageModel : BasePageModel
    {
        /// <summary>
        /// Discount percentage from the store; any value above 0 turns on the sale display. Setting
        /// it also notifies IsSale, PricePre and SaleDescription, which are all derived from it.
        /// </summary>
        int salePct;
        public int SalePct
        {
            get { return salePct; }
            set
            {
                if (salePct == value)
                {
                    return;
                }
                salePct = value;
                RaisePropertyChanged(nameof(IsSale));
                RaisePropertyChanged(nameof(PricePre));
                RaisePropertyChanged(nameof(SaleDescription));
                RaisePropertyChanged(nameof(SalePct));
            }
        }
        public bool IsSale => SalePct > 0;
        public string SaleTitle => AppResources.subscription_limitedtimeoffer;
        public string SaleDescription => string.Format(AppResources.subscription_pctdiscount, SalePct);


        /// <summary>
        /// Per-week price of Product1, shown as the price before the sale. Price holds the per-week
        /// price of single product 0.
        /// </summary>
        string _SaleFromPrice;
        public string SaleFromPrice { set { SetPriceField(ref _SaleFromPrice, nameof(SaleFromPrice), value); } get { return _SaleFromPrice; } }
        public string PricePre => IsSale ? AppResources.subscription_now : AppResources.subscription_only;

        string _Price;
        public string Price { set { SetPriceField(ref _Price, nameof(Price), value); } get { return _Price; } }

        string _PricePost;
        public string PricePost { set { SetPriceField(ref _PricePost, nameof(PricePost), value); } get { return _PricePost; } }
        /// <summary>
        /// Shared setter for the price strings. It skips equal values, so no redundant change
        /// notification is raised.
        /// </summary>
        void SetPriceField<T>(ref T field, string propertyName, T value)
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(propertyName);
        }

        string _PriceFinePrint;
        public string PriceFinePrint { set { SetPriceField(ref _PriceFinePrint, nameof(PriceFinePrint), value); } get { return _PriceFinePrint; } }

        bool _ShowRestore;
        public bool ShowRestore
        {
            set
            {
                if (_ShowRestore == value)
                {
                    return;
                }

                _ShowRestore = value;
                RaisePropertyChanged();
            }
            get
            {
                return _ShowRestore;
            }
        }

        public string Feature3
        {
            // Removes every asterisk from the resource text before display.
            get { return AppResources.Feature3_Text.Replace("*",""); }
        }

        public ICommand SubscribeCommand => new SafeCommand(ExecuteSubscribeCommand);

        public ICommand CancelCommand => new SafeCommand(ExecuteCancelCommand);

        public ICommand RestoreCommand => new SafeCommand(ExecuteRestoreCommand);

        /// <summary>
        /// ShowRestore controls the restore option. Messagepagemodel is the page model through
        /// which this popup shows its connection alerts.
        /// </summary>
        public PaidFoodItemPopupPageModel(bool ShowRestore, BasePageModel messagepagemodel)
        {
            this.ShowRestore = ShowRestore;
            this.messagepagemodel = messagepagemodel;
            // Fills the bindings from the store's current data, so the popup has content before
            // the refresh completes.
            UpdateBindings(null);
            // Reset after UpdateBindings, so connected becomes true only once an
            // AvailableProductsChanged update yields a price.
            connected = false;
            StoreInfo.Instance.RefreshAvailableProducts();
        }

        /// <summary>
        /// The storeInfo argument is not read; all data comes from StoreInfo.Instance, which is why
        /// the constructor can pass null.
        /// </summary>
        public void UpdateBindings(StoreInfo storeInfo)
        {
            Session.RecordTrace("PaidFoodItemPopup.UpdateBindings");
            StoreInfo store = StoreInfo.Instance;
            SalePct = store.CurrentSale();
            var price1 = store.ProductLocalPrice(store.Product1);
            var price0 = store.ProductLocalPrice(store.SingleProductID(0));
            SaleFromPrice = PerWeekPrice(store.Product1Class, price1);
            Price = PerWeekPrice(store.Product1Class, price0);
            PriceFinePrint = ProductTitle(store.Product1Class, price0);
            // Formatting the per-week template with an empty amount and trimming leaves only the
            // per-week wording, shown after the price.
            PricePost = string.Format(AppResources.subscription_xperweek, "").Trim();
            // A null or empty per-week price for product 0 counts as not connected, which
            // CheckStoreConnection relies on.
            connected = !String.IsNullOrEmpty(Price);
            // A purchase requested while the store was unavailable is started here once product
            // data arrives. This happens on every update while pendingPurchase is set.
            if (pendingPurchase != null)
            {
                StoreInfo.Instance.StartPurchase(pendingPurchase);
            }
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            // Registers UpdateBindings for the store's product-change message; Unsubscribe removes
            // the same registration.
            MessagingCenter.Subscribe<StoreInfo>(this, StoreInfo.AvailableProductsChanged, UpdateBindings);
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            MessagingCenter.Unsubscribe<StoreInfo>(this, StoreInfo.AvailableProductsChanged);
        }

        protected override void OnPremiumChanged(bool IsPremium)
        {
            base.OnPremiumChanged(IsPremium);
            // Any change in premium status closes the popup.
            CoreMethods.ClosePopup();
        }

        /// <summary>
        /// Turns a store price string into a weekly amount by multiplying it by a factor for the
        /// billing period: 1 for weekly, 1/4 for monthly, 7/90 for quarterly (a 90-day quarter) and
        /// 1/52 for yearly. For example, a quarterly 9.00 gives 9.00 × 7 / 90 = 0.70. A null price
        /// returns null, any other class leaves the factor at 0, and any exception is logged and
        /// yields "??".
        /// </summary>
        public static string PerWeekPrice(StoreInfo.ProductClass ProductClass, string price)
        {
            try
            {
                if (price == null)
                {
                    return null;
                }
                var perwk = 0.0;
                switch (ProductClass)
                {
                    case StoreInfo.ProductClass.Weekly:
                        perwk = 1;
                        break;
                    case StoreInfo.ProductClass.Monthly:
                        perwk = 1 / 4.0;
                        break;
                    case StoreInfo.ProductClass.Quarterly:
                        perwk = 7 / 90.0;
                        break;
                    case StoreInfo.ProductClass.Yearly:
                        perwk = 1 / 52.0;
                        break;
                }
                var p = new Price(price, true);
                return (p * perwk).ToString();
            }
            catch (Exception e)
            {
                Logger.Warning(e, "Price", price, "PerWeekPrice");
                return "??";
            }
        }

        /// <summary>
        /// Same approach as PerWeekPrice with monthly factors: 4 for weekly, 1 for monthly, 1/3 for
        /// quarterly and 1/12 for yearly. For example, a yearly 24.00 gives 2.00.
        /// </summary>
        public static string PerMonthPrice(StoreInfo.ProductClass ProductClass, string price)
        {
            try
            {
                if (price == null)
                {
                    return null;
                }
                var permo = 0.0;
                switch (ProductClass)
                {
                    case StoreInfo.ProductClass.Weekly:
                        permo = 4;
                        break;
                    case StoreInfo.ProductClass.Monthly:
                        permo = 1;
                        break;
                    case StoreInfo.ProductClass.Quarterly:
                        permo = 1 / 3f;
                        break;
                    case StoreInfo.ProductClass.Yearly:
                        permo = 1 / 12f;
                        break;
                }
                var p = new Price(price, true);
                return (p * permo).ToString();
            }
            catch (Exception e)
            {
                Logger.Warning(e, "Price", price, "PerMonthPrice");
                return "??";
            }
        }

        /// <summary>
        /// Wraps the raw price in the template for its billing period; an unmatched class gives an
        /// empty string.
        /// </summary>
        public static string ProductTitle(StoreInfo.ProductClass ProductClass, string price)
        {
            switch (ProductClass)
            {
                case StoreInfo.ProductClass.Weekly:
                    return string.Format(AppResources.subscription_xperweek, price);
                case StoreInfo.ProductClass.Monthly:
                    return string.Format(AppResources.subscription_xpermonth, price);
                case StoreInfo.ProductClass.Quarterly:
                    return string.Format(AppResources.subscription_xperquarter, price);
                case StoreInfo.ProductClass.Yearly:
                    return string.Format(AppResources.subscription_xperyear, price);
                default:
                    return "";
            }
        }

        /// <summary>
        /// Three outcomes. With no server connection an alert is shown and nothing starts; if the
        /// store is available the purchase starts at once; otherwise the product is remembered and
        /// CheckStoreConnection waits for prices.
        /// </summary>
        private void StartPurchase(string product)
        {
            if (!ServerCall.IsConnected)
            {
                Session.RecordMilestoneEvent("Buy pressed", product, "Not Connected");
                messagepagemodel.DisplayAlert("", AppResources.Store_UnableToConnect, AppResources.Ok);
                return;
            }

            if (StoreInfo.Instance.IsStoreAvailable)
            {
                Session.RecordMilestoneEvent("Buy pressed", product, "Starting Purchase");
                StoreInfo.Instance.StartPurchase(product);
            }
            else
            {
                Session.RecordMilestoneEvent("Buy pressed", product, "Pending");
                pendingPurchase = product;
                CheckStoreConnection();
            }
        }

        string pendingPurchase;
        /// <summary>
        /// True while a three-second wait is running, so repeated presses do not queue several
        /// waits and alerts.
        /// </summary>
        bool inhere;
        /// <summary>
        /// Returns at once if prices have already arrived. Otherwise it waits three seconds and
        /// checks again; if still not connected, it records the failure, shows the
        /// unable-to-connect alert and closes the popup.
        /// </summary>
        private async void CheckStoreConnection()
        {
            if (connected)
            {
                return;
            }
            if (inhere)
            {
                return;
            }
            inhere = true;
            await Task.Delay(3000);
            inhere = false;
            if (connected)
            {
                return;
            }
            Session.RecordMilestoneEvent("Store_UnableToConnect", "", "");
            messagepagemodel.DisplayAlert("", AppResources.Store_UnableToConnect, AppResources.Ok);
            CoreMethods.ClosePopup();
        }

        bool connected;
        BasePageModel messagepagemodel;

        void ExecuteSubscribeCommand()
        {
            Session.RecordEvent("PaidFoodItemPopup.Subscribe");
            StoreInfo store = StoreInfo.Instance;
            // Buys single product 0, the same product whose per-week price is shown as Price.
            StartPurchase(store.SingleProductID(0));
        }

        void ExecuteCancelCommand()
        {
            Session.RecordEvent("PaidFoodItemPopup.Cancel");
            CoreMethods.ClosePopup();
        }

        void ExecuteRestoreCommand()
        {
            Session.RecordEvent("PaidFoodItemPopup.Restore");
            StoreInfo.Instance.StartRestore();
        }

    }
}
