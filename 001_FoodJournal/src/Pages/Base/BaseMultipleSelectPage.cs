/*
 * Builds the shared layout of multi-select pages in code, so subclasses only supply a binding
 * context. All wiring is by property name, so that context must expose Items, ItemSelectedCommand
 * and DoneCommand.
 */
using FoodJournal.Controls.Cells;
using FoodJournal.Framework.AttachedProperties;
using FoodJournal.Helpers;
using FoodJournal.Resources;
using Xamarin.Forms;

namespace FoodJournal.Pages.Base
{
    /// <summary>
    /// Lists the model's Items as selectable rows; a tap runs ItemSelectedCommand, Done finishes.
    /// </summary>
    public abstract class BaseMultipleSelectPage : BasePage
    {
        protected BaseMultipleSelectPage()
        {
            var list = new ListView { HasUnevenRows = true, ItemTemplate = new DataTemplate(typeof(SelectableCell)) };
            list.SetBinding(ListView.ItemsSourceProperty, "Items");
            // Taps go through an attached property, which hands them to the bound command.
            list.SetBinding(ListViewItemTappedAttached.CommandProperty, "ItemSelectedCommand");
            Content = list;

            var done = new ToolbarItem { Text = AppResources.Done, IconImageSource = ImageFileExtension.GetOne("check"), Order = ToolbarItemOrder.Primary, Priority = 1 };
            done.SetBinding(ToolbarItem.CommandProperty, "DoneCommand");
            ToolbarItems.Add(done);
        }
    }
}
