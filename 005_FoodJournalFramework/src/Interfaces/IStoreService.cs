/*
 * In-app store contract. Products are requested as separate permanent and subscription id lists.
 * Results arrive only through callbacks: the available products, each purchased product, and a
 * purchase failure reported as a bool and a string. Restore reports through the same kind of
 * purchased-product callback.
 */
using System;
using System.Collections.Generic;

using FoodJournal.Framework.Models;

namespace FoodJournal.Framework.Interfaces
{
	public interface IStoreService
	{
		bool IsStoreAvailable { get; }

		void GetProducts(
			List<string> PermanentProductIDs,
			List<string> SubscriptionProductIDs,
			Action<List<StoreProduct>> callbackAvailableProducts,
			Action<StoreProduct> callbackPurchasedProduct
		);

		void StartPurchase(string ProductID, Action<StoreProduct> callbackPurchasedProduct, Action<bool, string> callbackPurchaseFailed);

		void StartRestore(Action<StoreProduct> callbackPurchasedProduct);

		void ManageSubscriptions();
	}
}
