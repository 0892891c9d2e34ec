using System.Linq;
using System.Text.RegularExpressions;

namespace FoodJournal.BL.Store
{
    /// <summary>
    /// Reads the parts of a store product id such as "subscription_q10_f7": the tier code "q10" and the free trial "_f7".
    /// </summary>
    public static class Pricing
    {
        static readonly Regex tier = new Regex("^[mqyp][0-9]+$");

        /// <summary>
        /// The tier code (m, q, y or p and a number); an id without one is returned whole.
        /// </summary>
        public static string CoreProduct(string productID)
        {
            return productID?.Split('_').FirstOrDefault(part => tier.IsMatch(part)) ?? productID;
        }

        /// <summary>
        /// The days of the free trial from an "_fN" part, else 0.
        /// </summary>
        public static int FreeDays(string productID)
        {
            var part = productID?.Split('_').FirstOrDefault(p => p.Length > 1 && p[0] == 'f' && p.Skip(1).All(char.IsDigit));
            return part == null ? 0 : int.Parse(part.Substring(1));
        }
    }
}
