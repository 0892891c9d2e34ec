using System;
using FoodJournal.Framework.Logging;
namespace FoodJournal.Framework.Performance
{
    /// <summary>
    /// Attribute carrying a boot limit value.
    /// </summary>
    public class BootLimitAttribute : Attribute
    {
        /// <summary>
        /// Holds the integer given where the attribute is applied, e.g. [BootLimit(3)].
        /// </summary>
        public int BootLimit { get; set; }

        public BootLimitAttribute(int BootLimit)
        {
            this.BootLimit = BootLimit;
        }
    }
}
