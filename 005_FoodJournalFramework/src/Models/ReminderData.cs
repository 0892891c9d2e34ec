/*
 * Serializable reminder settings: a time, a meal period and an enabled flag that starts true.
 */
namespace FoodJournal.Framework.Models
{
    using System;
    using System.Runtime.Serialization;

    using Enums;

    [DataContract]
    public class ReminderData
    {
        [DataMember]
        public TimeSpan Time;

        [DataMember]
        public Period Period;

        [DataMember]
        public bool Checked = true;
    }
}
