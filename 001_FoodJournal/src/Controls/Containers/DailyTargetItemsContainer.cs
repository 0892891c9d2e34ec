using FoodJournal.Controls.Cells;

namespace FoodJournal.Controls.Containers
{
    /// <summary>
    /// Lists the daily nutrition targets, one removable row per item.
    /// </summary>
    public class DailyTargetItemsContainer : ItemsContainer
    {
        public DailyTargetItemsContainer()
        {
            CellType = typeof(DailyTargetCell);
        }
    }

    /// <summary>
    /// The name the onboarding step uses for the same container.
    /// </summary>
    public class DailyTargetsContainer : DailyTargetItemsContainer
    {
    }
}
