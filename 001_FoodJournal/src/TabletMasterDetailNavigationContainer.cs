/*
 * Tablet subclass of MasterDetailNavigationContainer that AppNavigation builds on iOS tablets; it
 * adds nothing to its base.
 */
using FoodJournal.Extensions;
using FoodJournal.PageModels.Base;
using FreshMvvm;
using Xamarin.Forms;

namespace FoodJournal
{
    public class TabletMasterDetailNavigationContainer : MasterDetailNavigationContainer
    {
        public TabletMasterDetailNavigationContainer(bool UseMenu) : base(UseMenu)
        {

        }
    }
}
