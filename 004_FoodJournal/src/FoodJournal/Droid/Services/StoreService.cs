/*
 * Implements the store service with no billing, so no products are listed and every purchase is
 * refused.
 */
using System;
using System.Collections.Generic;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Models;

[assembly: Xamarin.Forms.Dependency(typeof(FoodJournal.Droid.Services.StoreService))]
namespace FoodJournal.Droid.Services
{
    /// <summary>
    /// No billing here: the store offers no products, owns nothing and refuses every purchase.
    /// </summary>
    public class StoreService : IStoreService
    {
        /// <summary>
        /// Reports the store as available, so callers go on to GetProducts and get the empty list.
        /// </summary>
        public bool IsStoreAvailable => true;

        public void GetProducts(List<string> PermanentProductIDs, List<string> SubscriptionProductIDs, Action<List<StoreProduct>> callbackAvailableProducts, Action<StoreProduct> callbackPurchasedProduct)
        {
            // The callback runs at once with an empty list, and callbackPurchasedProduct is never
            // called.
            callbackAvailableProducts(new List<StoreProduct>());
        }

        public void StartPurchase(string ProductID, Action<StoreProduct> callbackPurchasedProduct, Action<bool, string> callbackPurchaseFailed)
        {
            // Fails at once with false and a fixed message.
            callbackPurchaseFailed(false, "No billing in this build");
        }

        /// <summary>
        /// Restores nothing and never calls the callback.
        /// </summary>
        public void StartRestore(Action<StoreProduct> callbackPurchasedProduct)
        {
        }

        public void ManageSubscriptions()
        {
        }
    }
}
