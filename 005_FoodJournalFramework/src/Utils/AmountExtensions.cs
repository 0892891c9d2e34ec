/*
 * Builds display captions for amounts from two translated format strings. Both strings are fetched
 * together from the IInternalization registered in IOCContainer and cached statically. Reset
 * clears the cache, so the next PerCaption call fetches them again.
 */
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Logging;
using System.Collections.Generic;
using System;


namespace FoodJournal.Framework.Utils
{
    public static class AmountExtensions
    {
        /// <summary>
        /// PerX is formatted with one argument (the amount); PerX2 is formatted with two (the
        /// amount and the per amount).
        /// </summary>
        static string PerX;
        static string PerX2;
      
        public static void Reset()
        {
            PerX = null;
            PerX2 = null;
        }

        // format per 1oz  intelligenly, ignoring the per amount for standard measures, eg a cup, a toche
        public static string PerCaption(this Amount amount, Amount perAmount)
        {
            try
            {
                // Only PerX is tested because both strings are loaded together.
                if (PerX == null)
                {
                    var translator = IOCContainer.Resolve<IInternalization>();
                    PerX = translator.Translate("PerX");
                    PerX2 = translator.Translate("PerX2");
                }
                // A standard unit or a zero per amount uses PerX with the amount alone; otherwise
                // PerX2 is used with both the amount and the per amount.
                return amount.IsStandardUnit ? string.Format(PerX, amount.ToString(true))
                                     : perAmount.IsZero ? string.Format(PerX, amount.ToString(true))
                                     : string.Format(PerX2, amount.ToString(true), perAmount.ToString(true));
            }
            catch (Exception ex)
            {
                // Any failure, such as no IInternalization registered (Resolve throws) or a format
                // string with the wrong placeholders, is logged with the inputs and the cached
                // strings.
                Logger.Warning(ex, new System.Collections.Generic.Dictionary<string, string>
                { { "Amount.IsStandardUnit", amount.IsStandardUnit.ToString() },
                    { "AppResources.PerX", PerX},
                    { "AppResources.PerX2", PerX2},
                    { "AmountText", amount.ToString(false)},
                    { "TotalWeight", perAmount.ToString(false)}
                }, "PerCaption");
                return amount.ToString(true);
            }
        }

        // format weight intelligenly, ignoring a baseamount for standard measures, eg remove - 1 cup ( 227g ) -> 1 cup
        public static string WithWeight(this Amount amount, Amount perAmount)
        {
            // A zero amount gives an empty string. A standard unit or a zero per amount gives the
            // amount alone; otherwise the result is "amount (perAmount)".
            if (amount.IsZero) return "";
            return amount.IsStandardUnit || perAmount.IsZero ? amount.ToString(true) :
                    string.Format("{0} ({1})", amount.ToString(true), perAmount.ToString(true));
        }

    }
}
