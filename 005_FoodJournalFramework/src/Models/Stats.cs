/*
 * Records a date, a version string, milestone data and string-pair traces; both lists start empty.
 */
using System;
using System.Collections.Generic;
namespace FoodJournal.Framework.Models
{
    public class Stats
    {
        public DateTime Date;
        public string Version;
        public List<MilestoneData> Milestones = new List<MilestoneData>();
        public List<Tuple<string, string>> Traces = new List<Tuple<string, string>>();
    }
}
