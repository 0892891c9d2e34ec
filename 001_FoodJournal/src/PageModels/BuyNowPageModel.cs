/*
 * Drives the purchase popup. The constructor reads the sale percentage, single-product mode and
 * free-day count from the StoreInfo singleton, fills the price texts through UpdateBindings, and
 * then asks the store to refresh its products. Each later AvailableProductsChanged message runs
 * UpdateBindings again. UpdateBindings picks the product set that matches SalePct and marks the
 * store connected once any price text is nonempty. Buy taps go through StartPurchase, which either
 * shows an alert, parks the product in pendingPurchase while a 3-second connection check runs, or
 * starts the purchase. UpdateBindings hands any parked product to the store, and a premium change
 * closes the popup.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;

using FoodJournal.Extensions;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.BL.Store;
using FoodJournal.BL.Server;
using FoodJournal.Pages;
using System.Threading.Tasks;
using static FoodJournal.BL.Store.StoreInfo;

namespace FoodJournal.PageModels
{
    public class BuyNowPageModel : FoodJournal.PageModels.Base.BasePageModel
    {
        #region Properties
        public string Price1
        {
            get { return _Price1; }
            set
            {
                // The ordinal comparison skips the change notification when the text is identical,
                // so rebinding the same price does not refresh the view.
                if (string.Equals(_Price1, value, StringComparison.Ordinal)) return;

                _Price1 = value;
                RaisePropertyChanged(nameof(Price1));
            }
        }
        string _Price1;

        public string Price2
        {
            get { return _Price2; }
            set
            {
                if (string.Equals(_Price2, value, StringComparison.Ordinal)) return;

                _Price2 = value;
                RaisePropertyChanged(nameof(Price2));
            }
        }
        string _Price2;

        public string UPGRADE => FoodJournal.Resources.AppResources.subscription_premium.ToUpper();

        public Boolean ShowRestore
        {
            get { return _ShowRestore; }
            set
            {
                if (_ShowRestore == value) return;

                _ShowRestore = value;
                RaisePropertyChanged(nameof(ShowRestore));
            }
        }
        Boolean _ShowRestore;

        /// <summary>
        /// Several bound values derive from SalePct, so its setter announces them as well as
        /// itself.
        /// </summary>
        public int SalePct
        {
            get { return _SalePct; }
            set
            {
                if (_SalePct == value) return;

                _SalePct = value;
                RaisePropertyChanged(nameof(PctOff));
                RaisePropertyChanged(nameof(LimitedPctOff));
                // Each read of Buy2Command builds a new SafeCommand, so announcing it makes the
                // binding fetch a fresh command.
                RaisePropertyChanged(nameof(Buy2Command));
                RaisePropertyChanged(nameof(SalePct));
            }
        }
        int _SalePct;

        public string PctOff
        {
            // The percentage is formatted into the resource template; for example, SalePct 50
            // fills the template's placeholder with 50.
            get { return string.Format(FoodJournal.Resources.AppResources.subscription_pctdiscount, SalePct); }
        }
        public string LimitedPctOff
        {
            // Puts the limited-time text on the first line, then CRLF, then the PctOff text.
            get { return string.Format("{0}\r\n{1}", FoodJournal.Resources.AppResources.subscription_limitedtimeoffer, PctOff); }
        }

        /// <summary>
        /// FromPrice1 and FromPrice2 hold the undiscounted local price and are only assigned by
        /// UpdateBindings while a sale is active.
        /// </summary>
        public string FromPrice1
        {
            get { return _FromPrice1; }
            set
            {
                if (string.Equals(_FromPrice1, value, StringComparison.Ordinal)) return;

                _FromPrice1 = value;
                RaisePropertyChanged(nameof(FromPrice1));
            }
        }
        string _FromPrice1;

        public string FromPrice2
        {
            get { return _FromPrice2; }
            set
            {
                if (string.Equals(_FromPrice2, value, StringComparison.Ordinal)) return;

                _FromPrice2 = value;
                RaisePropertyChanged(nameof(FromPrice2));
            }
        }
        string _FromPrice2;

        public Boolean IsSale
        {
            get { return _IsSale; }
            set
            {
                if (_IsSale == value) return;

                _IsSale = value;
                // IsSale2 is computed from IsSale and ShowBuy2, so the setters of both announce
                // it.
                RaisePropertyChanged(nameof(IsSale2));
                RaisePropertyChanged(nameof(IsSale));
            }
        }
        Boolean _IsSale;

        public Boolean ShowBuy2
        {
            get { return _ShowBuy2; }
            set
            {
                if (_ShowBuy2 == value) return;

                _ShowBuy2 = value;
                RaisePropertyChanged(nameof(IsSale2));
                RaisePropertyChanged(nameof(ShowBuy2));
            }
        }
        Boolean _ShowBuy2;

        /// <summary>
        /// True only when a sale is running and the second product is shown.
        /// </summary>
        public Boolean IsSale2 { get { return IsSale && ShowBuy2; } }

        public Boolean IsDaysFree
        {
            get { return _IsDaysFree; }
            set
            {
                if (_IsDaysFree == value) return;

                _IsDaysFree = value;
                RaisePropertyChanged(nameof(IsDaysFree));
            }
        }
        Boolean _IsDaysFree;

        public string DaysFreeText
        {
            get { return _DaysFreeText; }
            set
            {
                if (string.Equals(_DaysFreeText, value, StringComparison.Ordinal)) return;

                _DaysFreeText = value;
                RaisePropertyChanged(nameof(DaysFreeText));
            }
        }
        string _DaysFreeText;
        /// <summary>
        /// Removes every asterisk from the resource text.
        /// </summary>
        public string Feature3 => FoodJournal.Resources.AppResources.Feature3_Text.Replace("*", "");

        /// <summary>
        /// Each read creates a new SafeCommand that wraps the handler.
        /// </summary>
        public ICommand Buy1Command => new SafeCommand(ExecuteBuy1Command);
        public ICommand Buy2Command => new SafeCommand(ExecuteBuy2Command);
        public ICommand CancelCommand => new SafeCommand(ExecuteCancelCommand);
        public ICommand RestoreCommand => new SafeCommand(ExecuteRestoreCommand);
        #endregion

        #region Initialization
        /// <summary>
        /// The properties are set before UpdateBindings because it chooses its price branch from
        /// SalePct. connected is cleared after that first call, so only a later UpdateBindings
        /// call, such as the one driven by AvailableProductsChanged, can mark the store connected.
        /// </summary>
        public BuyNowPageModel(Boolean ShowRestore, FoodJournal.PageModels.Base.BasePageModel messagepagemodel)
        {
            StoreInfo  si = StoreInfo.Instance;

            this.ShowRestore = ShowRestore;
            this.messagepagemodel = messagepagemodel;

            SalePct = si.CurrentSale();
            // Any nonzero percentage counts as a sale, and a free-day offer counts only when
            // DaysFree is positive.
            IsSale = (SalePct!=0);
            ShowBuy2 = !si.IsSingleProductMode;
            IsDaysFree = (si.DaysFree > 0);

            // The text is formatted even when DaysFree is 0. IsDaysFree controls whether it is
            // shown.
            DaysFreeText = string.Format(FoodJournal.Resources.AppResources.subscription_xdayfree, si.DaysFree);
            UpdateBindings(null);
            connected = false;
            // Runs last. The refreshed products come back through the AvailableProductsChanged
            // message, which UpdateBindings handles.
            si.RefreshAvailableProducts();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            // The message passes the sending StoreInfo, but UpdateBindings ignores it and reads
            // StoreInfo.Instance.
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
            // Any premium change closes the popup, whatever the IsPremium value is.
            CoreMethods.ClosePopup();
        }
        #endregion

        /// <summary>
        /// connected is true once UpdateBindings has produced at least one nonempty price text.
        /// </summary>
        Boolean connected;
        BasePageModel messagepagemodel;

        /// <summary>
        /// This is fire-and-forget async void. It returns at once if the store is connected or a
        /// check is already waiting. Otherwise it waits 3 seconds, and if still not connected it
        /// records a milestone, shows the alert through messagepagemodel and closes this popup.
        /// </summary>
        async void CheckStoreConnection()
        {
            if (connected)
                return;

            if (inhere)
                return;

            // inhere stops repeated Buy taps from stacking several 3-second waits and several
            // alerts.
            inhere = true;
            await Task.Delay(3000);
            inhere = false;

            if (connected)
                return;

            Session.RecordMilestoneEvent("Store_UnableToConnect");
            messagepagemodel.DisplayAlert("", FoodJournal.Resources.AppResources.Store_UnableToConnect, FoodJournal.Resources.AppResources.Ok);
            CoreMethods.ClosePopup();
        }

        /// <summary>
        /// Maps the billing period to its per-period template; for example, Monthly with price
        /// "4.99" fills subscription_xpermonth with "4.99". Any other class gives an empty string,
        /// which UpdateBindings treats as no price when deciding connected.
        /// </summary>
        public static string ProductTitle(StoreInfo.ProductClass ProductClass, string price)
        {
            switch (ProductClass)
            {
                case StoreInfo.ProductClass.Weekly:
                    return string.Format(FoodJournal.Resources.AppResources.subscription_xperweek, price);
                case StoreInfo.ProductClass.Monthly:
                    return string.Format(FoodJournal.Resources.AppResources.subscription_xpermonth, price);
                case StoreInfo.ProductClass.Quarterly:
                    return string.Format(FoodJournal.Resources.AppResources.subscription_xperquarter, price);
                case StoreInfo.ProductClass.Yearly:
                    return string.Format(FoodJournal.Resources.AppResources.subscription_xperyear, price);
                default:
                    return "";
            }
        }

        /// <summary>
        /// Formats the price into the one-time purchase template.
        /// </summary>
        public static string PermanentProductTitle(string price)
        {
            return string.Format(FoodJournal.Resources.AppResources.StoreText_PricingTermsOneTime, price);
        }

        /// <summary>
        /// At SalePct 0 both prices use the regular products. At 50 both use the Sale50 products
        /// and both FromPrice values get the regular prices. At any other value only Price1 can
        /// change, for 20, 25 or 40 only, and FromPrice1 is set. Price2 keeps its previous text,
        /// and a value such as 30 leaves Price1 unchanged.
        /// </summary>
        public void UpdateBindings(StoreInfo storeInfo)
        {
            Session.RecordTrace("BuyNow.UpdateBindings");

            StoreInfo  si = StoreInfo.Instance;

            if (SalePct==0)
            {
                Price1 = ProductTitle(si.Product1Class, si.ProductLocalPrice(si.Product1));
                Price2 = ProductTitle(si.Product2Class, si.ProductLocalPrice(si.Product2));
            }
            else if (SalePct==50)
            {
                Price1 = ProductTitle(si.Product1Class, si.ProductLocalPrice(si.Product1Sale50));
                Price2 = ProductTitle(si.Product2Class, si.ProductLocalPrice(si.Product2Sale50));

                FromPrice1 = si.ProductLocalPrice(si.Product1);
                FromPrice2 = si.ProductLocalPrice(si.Product2);
            }
            else
            {
                if (SalePct==20)
                    Price1 = ProductTitle(si.Product1Class, si.ProductLocalPrice(si.Product1Sale20));
                if (SalePct==25)
                    Price1 = ProductTitle(si.Product1Class, si.ProductLocalPrice(si.Product1Sale25));
                if (SalePct==40)
                    Price1 = ProductTitle(si.Product1Class, si.ProductLocalPrice(si.Product1Sale40));

                FromPrice1 = si.ProductLocalPrice(si.Product1);
            }

            // For example, if both products are still unknown to the store and ProductLocalPrice
            // yields empty text, the titles stay empty only when the class is unmatched; any
            // nonempty title sets connected.
            connected = (!string.IsNullOrEmpty(Price1) || !string.IsNullOrEmpty(Price2));

            // A Buy tap that was parked while the store was unavailable is handed to the store
            // here.
            if (pendingPurchase!=null)
                FoodJournal.BL.Store.StoreInfo.Instance.StartPurchase(pendingPurchase);

        }

        /// <summary>
        /// Product ID saved by StartPurchase when the store was not yet available.
        /// </summary>
        string pendingPurchase;
        /// <summary>
        /// True while CheckStoreConnection is waiting its 3 seconds.
        /// </summary>
        Boolean inhere;
        /// <summary>
        /// There are three outcomes. No server connection shows the alert and stops. A store that
        /// is not yet available parks the product and starts the timed check. Otherwise the
        /// purchase starts at once.
        /// </summary>
        private void StartPurchase(string product)
        {
            if (!ServerCall.IsConnected)
            {
                Session.RecordMilestoneEvent("Buy pressed", product, "Not Connected");
                messagepagemodel.DisplayAlert("", FoodJournal.Resources.AppResources.Store_UnableToConnect, FoodJournal.Resources.AppResources.Ok);
                return;
            }

            if (!StoreInfo.Instance.IsStoreAvailable)
            {
                Session.RecordMilestoneEvent("Buy pressed", product, "Pending");
                pendingPurchase = product;
                CheckStoreConnection();
                return;
            }
            else
            {
                Session.RecordMilestoneEvent("Buy pressed", product, "Starting Purchase");
                StoreInfo.Instance.StartPurchase(product);
            }
        }
        void ExecuteBuy1Command()
        {
            Session.RecordEvent("BuyNow.Buy1");
            StoreInfo  si = StoreInfo.Instance;
            // Buy1 takes SingleProductID(0) from the store and, unlike Buy2, does not consult
            // SalePct.
            StartPurchase(si.SingleProductID(0));
        }

        void ExecuteBuy2Command()
        {
            Session.RecordEvent("BuyNow.Buy2");
            StoreInfo  si = StoreInfo.Instance;
            // The 50% sale product is bought only when SalePct is 50. Any other sale buys the
            // regular Product2, which matches UpdateBindings changing Price2 only at 0 and 50.
            StartPurchase((SalePct==50) ? si.Product2Sale50 : si.Product2);
        }

        void ExecuteCancelCommand()
        {
            Session.RecordEvent("BuyNow.Cancel");
            CoreMethods.ClosePopup();
        }

        void ExecuteRestoreCommand()
        {
            Session.RecordEvent("BuyNow.Restore");
            // Hands restoring to the store without checking the connection first.
            FoodJournal.BL.Store.StoreInfo.Instance.StartRestore();
        }

    }
}
