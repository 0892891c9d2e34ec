using System;
using FoodJournal.Framework.Utils;

namespace FoodJournal.Framework.Structs
{
    /// <summary>
    /// A running total of optional values that remembers whether any missing value was added.
    /// </summary>
    public struct SingleIfTotal
    {
        public float Total;
        public bool NullAdded;

        public SingleIfTotal(float value, bool NullAdded)
        {
            Total = value;
            this.NullAdded = NullAdded;
        }

        /// <summary>
        /// Implicit zeroes
        /// </summary>
        /// <param name="value"></param>
        public static implicit operator SingleIfTotal(int value)
        {
            // Lets 0 seed a total, e.g. SingleIfTotal t = 0, with NullAdded false.
            return new SingleIfTotal(value, false);
        }

        /// <summary>
        /// Used to determine if any item is missing the Ratable Value
        /// </summary>        
        public static SingleIfTotal operator +(SingleIfTotal value1, float? value2)
        {
            // A missing value leaves Total unchanged but sets NullAdded. 120 plus null stays 120
            // with NullAdded true, and the flag never clears afterward.
            if (!value2.HasValue) return new SingleIfTotal(value1.Total, true);
            return new SingleIfTotal(value1.Total + value2.Value, value1.NullAdded);
        }

        public string ToUIString()
        {
            return Total.ToUIString();
        }
    }

    public class SingleIfTotalStats
    {
        public float Total;
        public int Count;
        public bool NullAdded;

        public float Average
        {
            // With Count 0 this is 0f / 0f, which gives NaN.
            get { return Total / Count; }
        }

        public void Add(SingleIfTotal value)
        {
            Total += value.Total;
            Count += 1;
            Min = Math.Min(Min, value.Total);
            Max = Math.Max(Max, value.Total);
            NullAdded |= value.NullAdded;
        }

        /// <summary>
        /// These start at the float extremes so the first Add sets both. With no Add they keep
        /// these values.
        /// </summary>
        public float Min = float.MaxValue;
        public float Max = float.MinValue;
    }
}
