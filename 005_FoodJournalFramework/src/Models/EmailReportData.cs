/*
 * A plain holder with no logic: ids, client time, app and user facts, e-mail addresses and
 * culture, the chosen nutrients with optional targets, the chosen meals and a list of DateXML
 * texts.
 */
using System;
using System.Collections.Generic;
using FoodJournal.Framework.Enums;

namespace FoodJournal.Framework.Models
{
    /// <summary>
    /// The journal report sent to the e-mail server as JSON.
    /// </summary>
    public class EmailReportData
    {
        public class SelectedProperty
        {
            public string Property;
            public float? Target;
        }

        public Guid SessionID, AppInstanceID, EventUniqueID;
        public DateTime ClientTime;
        public string UserID, Platform, AppName, Version, FirstDate, LastDate;
        public string ToEmail, ReplyToName, ReplyToEmail, UICulture;
        public List<SelectedProperty> SelectedProperties;
        public List<Period> SelectedMeals;
        public List<string> DateXML;
    }
}
