using System;

namespace FoodJournal.Models
{
    /// <summary>
    /// Runs the first Case whose type the value has; later cases are skipped.
    /// </summary>
    public class TypeSwitch
    {
        readonly object value;
        bool matched;

        public TypeSwitch(object value)
        {
            this.value = value;
        }

        public TypeSwitch Case<T>(Action<T> action)
        {
            if (!matched && value is T typed)
            {
                matched = true;
                action(typed);
            }
            return this;
        }
    }
}
