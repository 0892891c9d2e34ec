/*
 * Memberless page model that the recipe list uses as its default detail page.
 */
using FoodJournal.Framework.Performance;
using FoodJournal.PageModels.Base;

namespace FoodJournal.PageModels.Recipes
{
    [BootLimit(1)]
    public class EmptyRecipePageModel : BasePageModel
    {
    }
}
