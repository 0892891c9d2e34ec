/*
 * Labels where a search result comes from; System, being first, is the default value.
 */
namespace FoodJournal.Framework.Models
{
    public enum SearchSource
    {
        System,
        MoreFood,
        Recent,
        Recipes,
        Common,
        Database,
        MachineLearning
    }
}
