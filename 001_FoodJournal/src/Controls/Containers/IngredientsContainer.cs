using FoodJournal.Controls.Cells;

namespace FoodJournal.Controls.Containers
{
    /// <summary>
    /// Lists a recipe's ingredients, one removable row per item.
    /// </summary>
    public class IngredientsContainer : ItemsContainer
    {
        public IngredientsContainer()
        {
            CellType = typeof(IngredientCell);
        }
    }
}
