/*
 * Builds the app's store product IDs from the semicolon-separated PriceSkus setting in AppStats,
 * asks the store service to load them, and records purchases. The single instance is created on
 * first access, and its constructor parses the setting, derives discounted sale variants and
 * remaps IDs on iOS before it calls LoadStoreData. The store service reports back through the
 * callbacks, which cache the returned products in AppStats and in this object, and mark the app
 * paid when an active product arrives. CurrentSale and SingleProductID call each other, and
 * ProductLocalPrice falls back from live products to saved ones to a price derived from the ID
 * itself.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Utils;
using FoodJournal.Framework.Models;
using Xamarin.Forms;

namespace FoodJournal.BL.Store
{
    public class StoreInfo: BLService
    {
        /// <summary>
        /// Message names sent through MessageService when the loaded product list changes or when
        /// the app becomes paid.
        /// </summary>
        public static string AvailableProductsChanged = "AvailableProductsChanged";
        public static string PremiumChanged = "PremiumChanged";

        private IStoreService storeService;

        private static StoreInfo instance;

        public static StoreInfo Instance
        {
            // Created lazily, so the first caller of Instance also triggers the initial store load
            // from the constructor.
            get { return instance ?? (instance = new StoreInfo()); }
        }

        #region Products
        public bool SupportsSale;
        public bool IsSingleProductMode;
        public bool SupportStraightToStore;
        public bool SupportWeekPrice;
        public int DaysFree;
        public string ProductPermanent;
        public string Product1;
        public string Product2;
        public string Product1Sale20;
        public string Product1Sale25;
        public string Product1Sale40;
        public string Product1Sale50;
        public string Product2Sale50;
        public ProductClass Product1Class;
        public ProductClass Product2Class;
        public bool HasProductPermanent { get { return !string.IsNullOrEmpty(ProductPermanent); } }
        /// <summary>
        /// Non-subscription IDs to load; the only item ever added is the permanent product, and
        /// only when one is configured.
        /// </summary>
        private List<string> LoadProductIDs = new List<string>();
        private List<string> LoadSubscriptionIDs;

        /// <summary>
        /// Stays null until AvailableProductsCallBack runs, so ProductLocalPrice falls back to the
        /// saved list until then.
        /// </summary>
        private List<StoreProduct> AvailableProducts;
        #endregion

        private StoreInfo()
        {
            var appstats = AppStats;
            IOCContainer.Resolve<ISessionService>().RecordTrace("StoreInfo.ctor", appstats.PriceSkus, false);

            storeService = IOCContainer.Resolve<IStoreService>();

            // With no configured setting, a default is written back into AppStats, and Class gets
            // the DefaultPrices prefix so these users can be told apart.
            if (appstats.PriceSkus == null)
            {
                appstats.PriceSkus = "q10;q10;q10;;d";
                appstats.Class = $"DefaultPrices{appstats.Class}";
                Session.RecordMilestoneEvent("DefaultPrices", appstats.PriceSkus, "");
            }

            SupportWeekPrice = false;

            // UWP ignores PriceSkus completely and uses one fixed quarterly subscription with no
            // sale variants and no free days.
            if (Device.RuntimePlatform == "UWP")
            {
                Product1 = "subscription_t1";
                Product2 = "subscription_t1";
                SupportsSale = false;
                IsSingleProductMode = true;
                DaysFree = 0;
                Product1Class = ProductClass.Quarterly;
                Product2Class = ProductClass.Quarterly;
                LoadSubscriptionIDs = new List<string> { Product1 };
            }
            else
            {
                var parts = appstats.PriceSkus.Split(';');

                // The suffix falls back to _f7 only when there are fewer than four parts; an empty
                // fourth part, as in the default setting, gives an empty suffix.
                var app = parts.Length > 3 ? parts[3] : "_f7";
                SupportWeekPrice = parts.Length > 5 ? parts[5] == "w" : false;
                ProductPermanent = parts.Length > 6 ? parts[6] : "";

                if (!string.IsNullOrEmpty(ProductPermanent))
                {
                    ProductPermanent = $"premium_{ProductPermanent}";
                    if (Device.RuntimePlatform == "iOS") { ProductPermanent = ValidateiOSProduct(ProductPermanent); }
                    LoadProductIDs.Add(ProductPermanent);
                }

                // Tracing the default "q10;q10;q10;;d": it splits into five parts, so app is
                // empty, week price is off and there is no permanent product. Both IDs become
                // subscription_q10, and because the third part is not empty, single-product mode
                // is set.
                Product1 = $"subscription_{parts[0]}{app}";
                Product2 = $"subscription_{parts[1]}{app}";
                if (parts.Length > 2 && parts[2].Length > 0)
                {
                    IsSingleProductMode = true;
                    Product1 = $"subscription_{parts[2]}{app}";
                }

                // iOS IDs are remapped after the suffix is applied, and because required is true,
                // an unrecognised ID becomes subscription_i_q10 rather than null.
                if (Device.RuntimePlatform == "iOS")
                {
                    Product1 = ValidateiOSProduct(Product1, true);
                    Product2 = ValidateiOSProduct(Product2, true);
                }

                // Free days are taken from Product1 after any iOS remapping, so in single-product
                // mode they follow the third part.
                DaysFree = Pricing.FreeDays(Product1);

                LoadSubscriptionIDs = new List<string> {Product1, Product2};

                // Each helper returns null when the core product has no entry in its replacement
                // table, so a sale ID exists only for the supported price points.
                Product1Sale20 = GetSale20Product(Product1);
                Product1Sale25 = GetSale25Product(Product1);
                Product1Sale40 = GetSale40Product(Product1);
                Product1Sale50 = GetSale50Product(Product1);
                Product2Sale50 = GetSale50Product(Product2);

                // Without required, the remapping returns null for sale IDs it does not recognise,
                // which also turns off that sale.
                if (Device.RuntimePlatform == "iOS")
                {
                    Product1Sale20 = ValidateiOSProduct(Product1Sale20);
                    Product1Sale25 = ValidateiOSProduct(Product1Sale25);
                    Product1Sale40 = ValidateiOSProduct(Product1Sale40);
                    Product1Sale50 = ValidateiOSProduct(Product1Sale50);
                    Product2Sale50 = ValidateiOSProduct(Product2Sale50);
                }

                // In single-product mode only Product1 is offered, so any of its four variants is
                // enough; with two products, both 50% variants must exist.
                SupportsSale = IsSingleProductMode ? 
                                       Product1Sale20 != null || Product1Sale25 != null || Product1Sale40 != null || Product1Sale50 != null :
                                       Product1Sale50 != null && Product2Sale50 != null;

                // A sale ID is added to the load list only when it is not already there, so the
                // store request holds each of these IDs once.
                if (Product1Sale20 != null && !LoadSubscriptionIDs.Contains(Product1Sale20)) { LoadSubscriptionIDs.Add(Product1Sale20); }
                if (Product1Sale25 != null && !LoadSubscriptionIDs.Contains(Product1Sale25)) { LoadSubscriptionIDs.Add(Product1Sale25); }
                if (Product1Sale40 != null && !LoadSubscriptionIDs.Contains(Product1Sale40)) { LoadSubscriptionIDs.Add(Product1Sale40); }
                if (Product1Sale50 != null && !LoadSubscriptionIDs.Contains(Product1Sale50)) { LoadSubscriptionIDs.Add(Product1Sale50); }
                if (Product2Sale50 != null && !LoadSubscriptionIDs.Contains(Product2Sale50)) { LoadSubscriptionIDs.Add(Product2Sale50); }

                Product1Class = GetProductClass(Product1);
                Product2Class = GetProductClass(Product2);
            }

            // Straight-to-store is allowed exactly when only one product is offered.
            SupportStraightToStore = IsSingleProductMode;

            LoadStoreData();
        }

        /// <summary>
        /// Order matters because Contains matches substrings: the _f7 forms must be tested before
        /// plain q6, q8 and q10, since "q10_f7" also contains "q10".
        /// </summary>
        private static string ValidateiOSProduct(string product, bool required = false)
        {
            if (product != null)
            {
                if (product.Contains("q6_f7")) { return  "subscription_i_q6_f7"; }
                if (product.Contains("q8_f7")) { return  "subscription_i_q8_f7"; }
                if (product.Contains("q10_f7")) { return "subscription_i_q10_f7"; }
                if (product.Contains("q6")) { return     "subscription_i2_q6"; }
                if (product.Contains("q8")) { return     "subscription_i2_q8"; }
                if (product.Contains("q10")) { return    "subscription_i_q10"; }
                if (product.Contains("p24")) { return    "premium_p24"; }
                if (product.Contains("p32")) { return    "premium_p32"; }
                if (product.Contains("p40")) { return    "premium_p40"; }
            }
            // A null or unmatched product gives subscription_i_q10 when required, otherwise null.
            if (required) { return "subscription_i_q10"; }
            return null;
        }

        /// <summary>
        /// Maps the stored discount level to a percentage: 1 or 2 try 20 then 25, 3 or 4 try 40
        /// then 50, and any other value gives 0. A percentage is returned only when a sale ID
        /// exists for it. For example, with discount 3, no 40% ID and a 50% ID set,
        /// SingleProductID(40) gives Product1 and is skipped, so the result is 50.
        /// </summary>
        public int CurrentSale()
        {
            int discount = AppStats.CurrentDiscount;

            if (discount == 0) { return 0; }

            var half = 0;
            var quarter = 0;

            if (discount == 1 || discount == 2) { half = 20; quarter = 25; }
            if (discount == 3 || discount == 4) { half = 40; quarter = 50; }

            if (half != 0 && SingleProductID(half) != Product1) { return half; }
            if (quarter != 0 && SingleProductID(quarter) != Product1) { return quarter; }

            return 0;
        }

        #region helpers

        /// <summary>
        /// With sale 0, it asks CurrentSale for the percentage. CurrentSale passes only nonzero
        /// values back here, so the two never loop. An unknown percentage, or a sale without an ID,
        /// gives Product1.
        /// </summary>
        public string SingleProductID(int sale = 0)
        {
            if (sale == 0) { sale = CurrentSale();}

            if (sale == 20 && Product1Sale20 != null) { return Product1Sale20; }
            if (sale == 25 && Product1Sale25 != null) { return Product1Sale25; }
            if (sale == 40 && Product1Sale40 != null) { return Product1Sale40; }
            if (sale == 50 && Product1Sale50 != null) { return Product1Sale50; }

            return Product1;
        }

        /// <summary>
        /// string.Replace swaps every occurrence of the core product in the ID, so when the core
        /// product is q10, subscription_q10_f7 becomes subscription_q8_f7.
        /// </summary>
        private string GetSale20Product(string product)
        {
            var replacements = new Dictionary<string, string>
            {
                { "q10", "q8" },
                { "y10", "y8" }
            };

            var coreProduct = Pricing.CoreProduct(product);
            if (replacements.ContainsKey(coreProduct))
            {
                return product.Replace(coreProduct, replacements[coreProduct]);
            }
            return null;
        }

        private string GetSale40Product(string product)
        {
            var replacements = new Dictionary<string, string>
            {
                { "q10", "q6" },
                { "y10", "y6" }
            };

            var coreProduct = Pricing.CoreProduct(product);
            if (replacements.ContainsKey(coreProduct))
            {
                return product.Replace(coreProduct, replacements[coreProduct]);
            }
            return null;
        }

        private string GetSale25Product(string product)
        {
            var replacements = new Dictionary<string, string>
            {
                { "m4", "m3" },
                { "q4", "q3" },
                { "q8", "q6" },
                { "y8", "y6" }
            };

            var coreProduct = Pricing.CoreProduct(product);
            if (replacements.ContainsKey(coreProduct))
            {
                return product.Replace(coreProduct, replacements[coreProduct]);
            }
            return null;
        }

        /// <summary>
        /// Each entry halves the number in the core product, for example q8 to q4 and y12 to y6.
        /// </summary>
        private string GetSale50Product(string product)
        {
            var replacements = new Dictionary<string, string>
            {
                { "m4",  "m2" },
                { "m2",  "m1" },
                { "q4",  "q2" },
                { "q6",  "q3" },
                { "q8",  "q4" },
                { "y6",  "y3" },
                { "y8",  "y4" },
                { "y12", "y6" },
                { "q12", "q6" }
            };

            var coreProduct = Pricing.CoreProduct(product);
            if (replacements.ContainsKey(coreProduct))
            {
                return product.Replace(coreProduct, replacements[coreProduct]);
            }
            return null;
        }

        /// <summary>
        /// Letters are searched across the whole ID in the order w, m, q, y, and the first match
        /// wins, so subscription_q10 is Quarterly and anything without these letters counts as
        /// Monthly.
        /// </summary>
        private ProductClass GetProductClass(string product)
        {
            if (product.Contains("w")) { return ProductClass.Weekly; }
            if (product.Contains("m")) { return ProductClass.Monthly; }
            if (product.Contains("q")) { return ProductClass.Quarterly; }
            if (product.Contains("y")) { return ProductClass.Yearly; }
            return ProductClass.Monthly;
        }

        public enum ProductClass
        {
            Weekly = 0,
            Monthly,
            Quarterly,
            Yearly
        }
        #endregion

        #region External Access Functions

        private void LoadStoreData()
        {
            // Both lists must be fully built before this runs, which is why the constructor calls
            // it last.
            storeService.GetProducts(LoadProductIDs, LoadSubscriptionIDs, AvailableProductsCallBack, HasPurchasedProductsCallBack);
        }

        public bool IsStoreAvailable { get { return storeService.IsStoreAvailable; } }

        public void RefreshAvailableProducts()
        {
            // Runs the same request as LoadStoreData on a thread-pool task, so the caller does not
            // wait for the store.
            Task.Run(() => { storeService.GetProducts(LoadProductIDs, LoadSubscriptionIDs, AvailableProductsCallBack, HasPurchasedProductsCallBack); });
        }

        #endregion

        /// <summary>
        /// Looks up the price first in the products just loaded, then in the list saved in
        /// AppStats.
        /// </summary>
        public string ProductLocalPrice(string productID)
        {
            try
            {
                string price = AvailableProducts?.Find(p => p.ProductID == productID)?.LocalizedPrice;
                if (price != null) { return price; }

                if (price == null)
                {
                    price = AppStats.AvailableStoreProducts?.Find(p => p.ProductID == productID)?.LocalizedPrice;
                }

                // Outside UWP, with no known price, one is built from the ID: the letters m, q, y
                // and p are removed from the core product, and one is subtracted from what
                // remains. A core product q10 gives "10", which becomes "$9.99".
                if (price == null && Device.RuntimePlatform != "UWP")
                {
                    var coreProduct = Pricing.CoreProduct(productID);
                    coreProduct = coreProduct.Replace("m", "").Replace("q", "").Replace("y", "").Replace("p", "");
                    if (productID == "9PB5VRR9V8DW") { coreProduct = "10"; }
                    return "$" + (int.Parse(coreProduct) - 1).ToString() + ".99";
                }

                return price;
            }
            catch (Exception e) 
            {
                // Any failure, including a core product that is not a number after the letters are
                // removed, gives $9.99.
                Logger.Warning(e, "ProductLocalPrice");
                return "$9.99";
            }
        }

        public void StartPurchase(string productID)
        {
            Session.RecordMilestoneEvent("Starting purchase", productID, ProductLocalPrice(productID));
            // A successful purchase is reported through the same callback as the product load, so
            // the paid state is set in one place.
            storeService.StartPurchase(productID, HasPurchasedProductsCallBack, PurchaseCancelledCallback);
        }

        public void StartRestore()
        {
            Session.RecordMilestoneEvent("Starting restore", "", "");
            // A restore that finds an active product is handled by HasPurchasedProductsCallBack
            // like a new purchase.
            storeService.StartRestore(HasPurchasedProductsCallBack);
        }

        public void StartManageSubscription()
        {
            Session.RecordMilestoneEvent("Manage subscription", "", "");
            storeService.ManageSubscriptions();
        }

        #region Call Back Functions

        private void AvailableProductsCallBack(List<StoreProduct> products)
        {
            try
            {
                var appstats = AppStats;
                // The list is saved to AppStats before the in-memory copy is replaced, so
                // ProductLocalPrice can use it in later sessions before the store answers.
                appstats.AvailableStoreProducts = products;
                AppStatsRepository.SaveAppStats();

                // An empty list is recorded as a milestone but still replaces the current products
                // and still sends the change message.
                if (products.Count == 0)
                {
                    Session.RecordMilestoneEvent("0 Products Returned", "", "");
                }

                AvailableProducts = products;
                MessageService.SendOnUIThread(this, AvailableProductsChanged, true);
            }
            catch (Exception e) 
            {
                Logger.Warning(e, "AvailableProductsCallBack");
            }
        }

        private void HasPurchasedProductsCallBack(StoreProduct product)
        {
            try
            {
                var appstats = AppStats;

                var purchased = product != null && product.IsActive;
                var productID = product?.ProductID;

                // Acts only on the first active product while the app is unpaid. Null or inactive
                // products, and repeat reports, change nothing, and nothing here ever clears the
                // paid state.
                if (purchased && !appstats.IsPaid)
                {
                    // The sale percentage in effect at purchase time is stored along with the
                    // product and order IDs.
                    appstats.SetPaid(true, productID, CurrentSale(), product.OrderID);
                    Storage.SaveAppStats();
                    Session.RecordMilestoneEvent("Product Purchased", $"{productID}", $"{Monetization.VariationService.Instance.CurrentLevels()} {ProductLocalPrice(productID)} {product.OrderID}");
                    MessageService.SendOnUIThread(this, PremiumChanged, true, true);
                }
            }
            catch (Exception e) 
            {
                Logger.Warning(e, "HasPurchasedProductsCallBack");
            }
        }

        private void PurchaseCancelledCallback(bool byuser, string message)
        {
            // The cancellation is only recorded; the paid state stays as it was.
            Session.RecordMilestoneEvent("Purchase cancelled", byuser.ToString(), message);    
        }

        #endregion
    }
}
