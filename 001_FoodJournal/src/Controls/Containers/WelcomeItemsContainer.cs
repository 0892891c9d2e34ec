/*
 * Items container whose rows are created as WelcomeOptionCell instances, otherwise behaving like
 * its base.
 */
using FoodJournal.Controls.Cells;
using FoodJournal.Interfaces;

namespace FoodJournal.Controls.Containers
{
    public class WelcomeItemsContainer : ItemsContainer
    {
        public WelcomeItemsContainer()
        {
            CellType = typeof(WelcomeOptionCell);
        }
    }
}
