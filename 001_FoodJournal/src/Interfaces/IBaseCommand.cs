/*
 * A command that callers can tell to raise CanExecuteChanged whenever they choose.
 */
namespace FoodJournal.Interfaces
{
    public interface IBaseCommand : System.Windows.Input.ICommand
    {
        void RaiseCanExecuteChanged();
    }
}
