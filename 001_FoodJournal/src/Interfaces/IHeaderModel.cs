/*
 * Bindable header item with text, an active flag, an icon and an unselected icon.
 */
namespace FoodJournal.Interfaces
{
    public interface IHeaderModel : System.ComponentModel.INotifyPropertyChanged
    {
        string Text { get; set; }
        bool IsActive { get; set; }
        string Icon { get; set; }
        string UnselectedIcon { get; set; }
    }
}
