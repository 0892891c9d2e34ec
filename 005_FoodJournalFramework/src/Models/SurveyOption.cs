/*
 * Describes one survey choice keyed by a dotted path. It carries an action, data flags that
 * control which extra inputs show, and a parent key derived from the path so options can be
 * filtered by parent.
 */
using System;
using System.Linq;

namespace FoodJournal.Framework.Models
{
    public class SurveyOption
    {
        public bool All;
        public SurveyAction Action { get; set; } = SurveyAction.Thanks;
        private string key;
        private string parentkey;
        public SurveyData Data { get; set; } = SurveyData.Default;
        public string Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
                var split = value.Split('.');
                // Drops the last dot segment: "a.b.c" gives "a.b" and "a" gives "". A null key
                // throws here, and before any key is set parentkey is null.
                parentkey = string.Join(".", split.Take(split.Length - 1));
            }
        }
        public string Text { get; set; }
        public bool IsCheckMark { get; set; }
        public bool ShowProvideDetails { get { return Data.HasFlag(SurveyData.Details); } }
        public bool ShowCanContact { get { return Data.HasFlag(SurveyData.Contact); } }
        public bool ShowInformWhenFixed { get { return false; } }
        public bool MatchesKey(string FilterKey)
        {
            // The comparison is exact, so top-level options match an empty filter key.
            return (this.parentkey == FilterKey);
        }

        public override string ToString() { return this.Key; }

    }

    public class SurveyOptionData : SurveyOption
    {
        public SurveyOptionData(SurveyData data)
        {
            this.Data = data;
        }
    }
}
