/*
 * The same primary and secondary events as IActionCell plus a Removed event, each carrying an
 * object.
 */
namespace FoodJournal.Interfaces
{
    public interface IContainerCell
    {
        event System.EventHandler<object> Removed;
        event System.EventHandler<object> PrimaryEventRaised;
        event System.EventHandler<object> SecondaryEventRaised;
    }
}
