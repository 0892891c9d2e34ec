/*
 * Distinguishes two standard surveys; Survey is zero and therefore the default.
 */
namespace FoodJournal.Framework.Models
{
    public enum StandardSurvey
    {
        Survey,
        Rating
    }
}
