/*
 * Holds user feedback marked for data-contract serialization: its request type, days since
 * install, time since launch, rating, free text and a survey response.
 */
using FoodJournal.Framework.Enums;
using System;
using System.Runtime.Serialization;
namespace FoodJournal.Framework.Models
{
    [DataContract]
    public class UserFeedback
    {
        [DataMember]
        public FeedbackRequestType Type;
        [DataMember]
        public int DaySinceInstall;
        [DataMember]
        public TimeSpan TimeSinceLaunch;
        [DataMember]
        public int Rating;
        [DataMember]
        public string DetailedFeedback;
        [DataMember]
        public SurveyResponse SurveyResponse;
    }
}
