using System;
using System.Collections.Generic;
using System.Linq;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Logging;

/// <summary>
/// Handles requests to give feedback, etc.
/// </summary>
namespace FoodJournal.BL.UserInteraction
{
    // Simply handle the record/ask/refuse logic when we request feedback from a user
    public class FeedbackService : BLService
    {

        /// <summary>
        /// Set up the next feedback request. The status of the last request is in AppStats.CurrentFeedbackRequest.
        /// </summary>
        public FeedbackRequest GetNextRequest()
        {
            if (IsMockMode)
            {
                return new FeedbackRequest { Type = FeedbackRequestType.none };
            }

            var AppStats = BLService.AppStats;
            var currentState = AppStats.CurrentFeedbackRequest;
            if (!string.IsNullOrEmpty(AppStats.LoggedInEmail))
            {
                var userSettings = BLService.UserSettings;
                // We've done a feedback request, or we've never offered the reports?
                if (currentState == 4 || userSettings.WeeklyReportLastOffered == DateTime.MinValue)
                {
                    if (!userSettings.WeeklyReportsEnabled && !userSettings.OccasionalUpdatesEnabled)
                    {
                        // The reports reminder takes priority over everything else while both
                        // kinds of e-mail are off.
                        return new FeedbackRequest { Type = FeedbackRequestType.EmailReports };
                    }
                }
            }

            if (AppStats.SubscriptionExpiresUTC.HasValue)
            {
                // Asks about renewal from three days before expiry, at most three times in total
                // and at most once in any day or so.
                if (DateTime.UtcNow > AppStats.SubscriptionExpiresUTC.Value.AddDays(-3) && (AppStats.ReactivateRequestCount < 3))
                {
                    if (AppStats.LastReactivateRequest < DateTime.Today.AddDays(-1))
                    {
                        return new FeedbackRequest { Type = FeedbackRequestType.ExpiredReactivate };
                    }
                }
            }


            // State 0 ends here unless one of the reports or renewal checks above has already
            // returned.
            if (currentState == 0)
            {
                return new FeedbackRequest { Type = FeedbackRequestType.none };
            }
            // We can never have feedback more than once on one particular day, so we need to check that
            var installDay = AppStats.GetDaysSinceInstall;

            // Find the most recent Feedback, then count how many times
            // this same type has been recorded.
            // At the same time, we calculate the most recent rating.
            UserFeedback lastIteration = null;
            var lastIterationType = FeedbackRequestType.none;
            var lastRating = 0;
            var streak = 0;
            if (AppStats.Feedback != null)
            {
                // Walks from newest to oldest: the streak counts entries of the newest type and
                // lastRating takes the newest non-zero rating.
                for (var n = (AppStats.Feedback.Count - 1); n >= 0; n--)
                {
                    if (lastIteration == null)
                    {
                        lastIteration = AppStats.Feedback[n];
                        if (lastIteration.DaySinceInstall == installDay)
                        {
                            // "None" means he has done a feedback survey already today; goodbye
                            return new FeedbackRequest { Type = FeedbackRequestType.none };
                        }
                        lastIterationType = lastIteration.Type;
                        lastRating = lastIteration.Rating;
                    }
                    if (AppStats.Feedback[n].Type == lastIteration.Type)
                    {
                        streak++;
                    }
                    if (lastRating == 0)
                    {
                        lastRating = AppStats.Feedback[n].Rating;
                    }
                }
            }

            var request = new FeedbackRequest();

            if (currentState == 1 || currentState == 3)
            {
                // The rate and review prompts are held back while feedback is disabled until a
                // later UTC time.
                if (BLService.UserSettings.FeedbackDisabledTillUTC > DateTime.UtcNow)
                {
                    // Too soon for this
                    currentState = 0; // popup will not show
                }
            }

            if (currentState == 0)
            {
                request.Type = FeedbackRequestType.none;
            }
            // These checks are independent ifs, so an unmatched state, premium users in state 2,
            // or a low rating in state 3, all leave Type at its default.
            if (currentState == 1)
            {
                request.Type = FeedbackRequestType.Rate;
            }
            if (currentState == 2 && !AppStats.IsPremium)
            {
                request.Type = FeedbackRequestType.Premium;
            }
            if (currentState == 3 && (lastRating >= 4))
            {
                request.Type = FeedbackRequestType.StoreReview;
            }

            // A repeat of the same type continues the streak; any other type starts a new streak
            // at 1.
            if (lastIterationType == request.Type)
            {
                request.Streak = streak+1;
            }
            else
            {
                request.Streak = 1;
            }

            return request;
        }

        public class FeedbackRequest
        {
            public FeedbackRequestType Type;
            public int Streak;
            /// <summary>
            /// MinValue means no delay before showing.
            /// </summary>
            public DateTime ShowAfter = DateTime.MinValue;
        }

        /// <summary>
        /// Records the results of the user interaction and returns the follow-up request, if any.
        /// </summary>
        public FeedbackRequest RecordResponse(FeedbackRequestType RequestType, SurveyResponse response)
        {
            var request = new FeedbackRequest();

            if (response == null)
            {
                // A missing response is swapped for an empty one, so the rating and recording
                // steps below never see null.
                response = new SurveyResponse();
            }

            var save = true;
            switch (RequestType)
            {
                case FeedbackRequestType.Rate:
                    {
                        var rating = response.LastRating;
                        // Ratings of 4 or 5 lead on to a feedback prompt, 1 to 3 lead to the
                        // survey, and 0 asks nothing.
                        if (rating >= 4)
                        {
                            request.Type = FeedbackRequestType.Describe;
                        }
                        else if (rating > 0)
                        {
                            request.Type = FeedbackRequestType.Survey;
                        }
                        break;
                    }
                case FeedbackRequestType.Survey:
                    if (response?.Actions?.Contains(SurveyAction.SentEmail) ?? false)
                    {
                        request.Type = FeedbackRequestType.Describe;
                    }
                    break;
                case FeedbackRequestType.StoreReview:
                case FeedbackRequestType.Premium:
                    // We'll call it done
                    request.Type = FeedbackRequestType.none;
                    break;
                // Other types get no follow-up and are not recorded.
                default:
                    // Do not save any responses
                    save = false;
                    request.Type = FeedbackRequestType.none;
                    break;
            }
            if (save)
            {
                var appStats = BLService.AppStats;
                var installDay = appStats.GetDaysSinceInstall;
                if (appStats.Feedback == null)
                {
                    appStats.Feedback = new List<UserFeedback>();
                }

                UserFeedback lastIteration = null;
                if (appStats.Feedback.Count > 0)
                {
                    lastIteration = appStats.Feedback[appStats.Feedback.Count - 1];
                }
                // Or we could have asked these questions yesterday?
                if (lastIteration != null && lastIteration.DaySinceInstall != installDay)
                {
                    lastIteration = null;
                }
                // We want to still be able to record responses even without having actually entered a valid request
                // You cannot enter one of these surveys more than once a day
                if (lastIteration == null)
                {
                    lastIteration = new UserFeedback();
                    lastIteration.DaySinceInstall = installDay;
                    appStats.Feedback.Add(lastIteration);
                }
                // On a repeat the same day, the newer answer overwrites today's entry, so a day
                // keeps one entry.
                lastIteration.Type = RequestType;
                lastIteration.TimeSinceLaunch = DateTime.Now - BLService.Session.SessionStartTime;
                lastIteration.Rating = response.LastRating;
                lastIteration.SurveyResponse = response;
                // Written before the analytics event, so the stored answer survives if that call
                // fails.
                BLService.Storage.SaveAppStats();

                if (response != null)
                {
                    var survey = string.IsNullOrEmpty(response.Survey) ? "Feedback" : response.Survey;
                    var surveyResponse = response.ResponseKey;
                    // Falls back to the request type's name when no response key is given.
                    if (string.IsNullOrEmpty(surveyResponse))
                    {
                        surveyResponse = RequestType.ToString();
                    }
                    var detailedFeedback = lastIteration.DetailedFeedback;
                    // For ratings, the event detail is the star count.
                    if (RequestType == FeedbackRequestType.Rate)
                    {
                        detailedFeedback = response.LastRating.ToString();
                    }
                    BLService.Session.RecordMilestoneEvent(survey, surveyResponse, detailedFeedback);
                }
            }
            return request;
        }

    }
}
