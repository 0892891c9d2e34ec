/*
 * Plain property bag for one milestone event: event and session identifiers, client time, session
 * count, version, locale, experiment number, boot time, and the milestone name with two free-form
 * arguments.
 */
using System;

namespace FoodJournal.Framework.Models
{
    public class MilestoneData
    {
        public Guid EventUniqueID { get; set; }
        public DateTime ClientTime { get; set; }
        public Guid SessionID { get; set; }
        public int SessionCount { get; set; }
        public string Version { get; set; }
        public string Locale { get; set; }
        public int Experiment { get; set; }
        public int BootTime { get; set; }
        public string Milestone { get; set; }
        public string Argument1 { get; set; }
        public string Argument2 { get; set; }
    }
}
