/*
 * Names feedback request kinds; none is first, so it is the enum's default value.
 */
namespace FoodJournal.Framework.Models
{
    public enum FeedbackRequestType
    {
        none,
        Rate,
        Describe,
        Survey,
        StoreReview,
        Thanks,
        Faster,
        Premium,
        EmailReports,
        ExpiredReactivate
    }
}
