/*
 * Contract to clear a root menu and add pages keyed by page-model type.
 */
using FoodJournal.PageModels.Base;

namespace FoodJournal.Interfaces
{
    public interface IRootNavigationContainer
    {
        void ClearMenu();
        void AddPage<T>(string MenuName, string Image, string FontIcon, bool Bottom) where T : BasePageModel;
    }
}
