/*
 * Records one survey answer with the app instance, time, survey name, dotted response key, notes,
 * actions, contact details and usage figures. It splits the key into a category and a selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FoodJournal.Framework.Models
{
    public class SurveyResponse
    {
        public Guid AppInstanceID { get; set; }
        /// <summary>
        /// Defaults to the UTC time at which the object is created.
        /// </summary>
        public DateTime DateTimeUTC { get; set; } = DateTime.UtcNow;
        public string Survey { get; set; }
        public string ResponseKey { get; set; }
        public string Category
        {
            get
            {
                // Returns the text before the first dot, or the whole key when there is no dot; it
                // is empty when the key is null.
                return (ResponseKey ?? "").Split('.')[0];
            }
        }
        public string Selection
        {
            get
            {
                if (!(ResponseKey ?? "").Contains('.'))
                    return null;
                // Returns everything after the first dot, so "a.b.c" gives category "a" and
                // selection "b.c".
                return ResponseKey.Substring(ResponseKey.IndexOf('.') + 1);
            }
        }
        public string DetailedNotes { get; set; }
        public IEnumerable<SurveyAction> Actions { get; set; }
        public string ActionResult { get; set; }

        public string ProbableEmail { get; set; }
        public string ContactEmail { get; set; }

        public int LastRating { get; set; }
        public int DaysSinceInstall { get; set; }
    }
}
