/*
 * Builds the shared layout of single-choice pages in code, so subclasses only set a binding
 * context. Every binding is by string, so the context must expose Items, ItemSelectedCommand and
 * CancelCommand under those names.
 */
using FoodJournal.Controls.Cells;
using FoodJournal.Framework.AttachedProperties;
using FoodJournal.Resources;
using Xamarin.Forms;

namespace FoodJournal.Pages.Base
{
    /// <summary>
    /// Lists the model's Items as selectable rows; a tap runs ItemSelectedCommand, Cancel closes.
    /// </summary>
    public abstract class BaseSelectSingleItemPage : BasePage
    {
        protected BaseSelectSingleItemPage()
        {
            var list = new ListView { HasUnevenRows = true, ItemTemplate = new DataTemplate(typeof(SelectableCell)) };
            list.SetBinding(ListView.ItemsSourceProperty, "Items");
            list.SetBinding(ListViewItemTappedAttached.CommandProperty, "ItemSelectedCommand");
            Content = list;

            // The toolbar offers Cancel as text only, with no icon and no Done button.
            var cancel = new ToolbarItem { Text = AppResources.Cancel, Order = ToolbarItemOrder.Primary, Priority = 1 };
            cancel.SetBinding(ToolbarItem.CommandProperty, "CancelCommand");
            ToolbarItems.Add(cancel);
        }
    }
}
