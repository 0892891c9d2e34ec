using System;
using System.Collections.Generic;
using System.Linq;

namespace FoodJournal.Framework.Models
{
    /// <summary>
    /// The serving sizes of a food item, stored as ServingSize lines separated by '|'.
    /// </summary>
    public class ServingSizeCollection
    {
        const char SEPARATOR = '|';

        readonly List<ServingSize> sizes = new List<ServingSize>();

        public IEnumerable<ServingSize> Amounts => sizes;

        public Amount FirstAmount => sizes.Count > 0 ? sizes[0].Amount : default(Amount);

        public void Read(string line)
        {
            sizes.Clear();
            if (string.IsNullOrEmpty(line))
                return;
            foreach (var part in line.Split(SEPARATOR))
            {
                var size = new ServingSize(part);
                if (size.IsValid)
                    sizes.Add(size);
            }
        }

        public string ToStorageString() => string.Join(SEPARATOR.ToString(), sizes.Select(s => s.ToString()).Where(s => s != null));

        public void Add(Amount amount) => sizes.Add(new ServingSize(amount, GetWeight(amount)));

        public void Delete(ServingSize size) => sizes.Remove(size);

        /// <summary>
        /// The size in the amount's unit; when none has it, a size made of the amount itself (not added), so callers always get one.
        /// </summary>
        public ServingSize BestMatch(Amount amount)
        {
            return sizes.FirstOrDefault(s => string.Equals(s.Amount.Unit, amount.Unit, StringComparison.OrdinalIgnoreCase))
                ?? new ServingSize(amount, amount.IsStandardUnit ? GetWeight(amount) : null);
        }

        /// <summary>
        /// Grams for an amount: through a size of its unit that has a weight, else through the unit itself, using a size's ml to gram ratio for volumes.
        /// </summary>
        public float? GetWeight(Amount amount)
        {
            if (!amount.IsValid)
                return null;
            var size = sizes.FirstOrDefault(s => s.Gram > 0 && s.Amount.Value > 0 && string.Equals(s.Amount.Unit, amount.Unit, StringComparison.OrdinalIgnoreCase));
            if (size != null)
                return amount.Value / size.Amount.Value * size.Gram;
            if (amount.IsSameKind(Amount.FromGram(1)))
                return amount.BaseQuantity;
            if (amount.IsStandardUnit)
            {
                var density = sizes.FirstOrDefault(s => s.Milliliter > 0 && s.Gram > 0)
                    ?? sizes.FirstOrDefault(s => s.Gram > 0 && s.Amount.IsSameKind(amount));
                if (density != null)
                    return amount.BaseQuantity * density.Gram / (density.Milliliter > 0 ? density.Milliliter : density.Amount.BaseQuantity);
            }
            return null;
        }

        /// <summary>
        /// Sets the size for the amount's unit to the given weight, e.g. a yield of 4 cups and 800 g keeps 200 g per cup; adds it when there is none.
        /// </summary>
        public void UpdateServingSize(ServingSize size, Amount amount, float gram)
        {
            if (size == null || !sizes.Contains(size))
                size = sizes.FirstOrDefault(s => string.Equals(s.Amount.Unit, amount.Unit, StringComparison.OrdinalIgnoreCase));
            if (size == null)
            {
                sizes.Add(new ServingSize(amount, gram));
                return;
            }
            size.Amount = amount;
            size.Gram = gram;
            size.Milliliter = 0;
        }
    }
}
