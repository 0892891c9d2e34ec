/*
 * Event data carrying an old and a new integer index, both set after construction.
 */
using System;

namespace FoodJournal.Controls
{
    public class IndexChangedEventArgs: EventArgs
    {
        public IndexChangedEventArgs() { }
        
        public int OldValue { get; set; }
        
        public int NewValue { get; set; }
    }
}
