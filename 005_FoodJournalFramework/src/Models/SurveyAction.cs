/*
 * Lists thirteen survey action values; None is zero, so an unset action reads as None.
 */
namespace FoodJournal.Framework.Models
{
    public enum SurveyAction
    {
        None,
        Thanks,
        Contact,
        Inform,
        StopFeedback,
        SwitchToAdsOnly,
        CheckLatestVersion,
        HelpWithTranslation,
        Discount,
        Navigate,
        Redirect,
        ReportBug,
        SentEmail
    }
}
