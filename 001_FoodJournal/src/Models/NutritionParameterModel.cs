/*
 * Selectable item wrapping a nutrition point, captioned by its localized text and carrying the
 * caller's lock flag.
 */
using FoodJournal.Framework.Models;

namespace FoodJournal.Models
{
    public class NutritionParameterModel : SelectableItemModel<NutritionPoint>
    {
        public NutritionParameterModel(NutritionPoint NutritionPoint, bool IsLocked)
            : base(NutritionPoint, NutritionPoint.GetLocalizedText(), false, IsLocked) {}
    }
}
