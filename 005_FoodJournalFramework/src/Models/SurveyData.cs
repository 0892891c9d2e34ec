/*
 * Flag values that combine by bitwise OR; Email is an alias of Contact.
 */
using System;

namespace FoodJournal.Framework.Models
{
    [Flags]
    public enum SurveyData
    {
        None = 0,
        Details = 1,
        Contact = 2,
        Email = Contact,
        Inform = 4,
        /// <summary>
        /// 5 is Details (1) plus Inform (4).
        /// </summary>
        Default = 5,
        /// <summary>
        /// 7 sets the three low flags but leaves out ProvideMultiple (8).
        /// </summary>
        All = 7,
        ProvideMultiple = 8
    }
}
