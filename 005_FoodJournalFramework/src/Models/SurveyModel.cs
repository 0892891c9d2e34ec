/*
 * Describes one survey by key, titles and options, and delegates the choice of which options to
 * show to a function set on each instance.
 */
using System;
using System.Collections.Generic;

namespace FoodJournal.Framework.Models
{
    public class SurveyModel
    {
        public StandardSurvey Key { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public List<SurveyOption> Options { get; set; }

        public Func<SurveyModel, SurveyOption, HashSet<SurveyAction>, List<SurveyOption>> GetCurrentOptionsFunc;
        /// <summary>
        /// Passes this model as the first argument. GetCurrentOptionsFunc must be assigned first,
        /// or the call throws.
        /// </summary>
        public List<SurveyOption> GetCurrentOptions(SurveyOption option, HashSet<SurveyAction> selectedActions) => GetCurrentOptionsFunc.Invoke(this, option, selectedActions);
    }
}
