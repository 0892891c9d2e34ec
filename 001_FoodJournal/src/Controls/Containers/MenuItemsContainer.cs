using FoodJournal.Controls.Cells;

namespace FoodJournal.Controls.Containers
{
    /// <summary>
    /// Lists the menu entries, one menu row per item.
    /// </summary>
    public class MenuItemsContainer : ItemsContainer
    {
        public MenuItemsContainer()
        {
            CellType = typeof(MenuItem);
        }
    }
}
