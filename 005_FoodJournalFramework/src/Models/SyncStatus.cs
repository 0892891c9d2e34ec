/*
 * Wraps a list of file statuses that starts empty.
 */
using System.Collections.Generic;

namespace FoodJournal.Framework.Models
{
    public class SyncStatus
    {
        public List<SyncFileStatus> Files { get; set; } = new List<SyncFileStatus>();
    }
}
