/*
 * Describes a store product's id, localized price, purchase state, active flag and order id, with
 * all five fields marked for data-contract serialization.
 */
using System.Runtime.Serialization;

namespace FoodJournal.Framework.Models
{
    [DataContract]
    public class StoreProduct
    {
        [DataMember]
        public string ProductID;
        [DataMember]
        public string LocalizedPrice;
        [DataMember]
        public string PurchaseState;
        [DataMember]
        public bool IsActive;
        [DataMember]
        public string OrderID;

        /// <summary>
        /// Copies each argument into the field of the same name.
        /// </summary>
        public StoreProduct(string ProductID, string LocalizedPrice, string PurchaseState, bool IsActive, string OrderID)
        {
            this.ProductID = ProductID;
            this.LocalizedPrice = LocalizedPrice;
            this.PurchaseState = PurchaseState;
            this.IsActive = IsActive;
            this.OrderID = OrderID;
        }

        /// <summary>
        /// Leaves every field at its default (null strings and false) for callers that fill the
        /// fields afterwards.
        /// </summary>
        public StoreProduct()
        {
        }
    }
}
