/*
 * Cell events for a primary and a secondary action, each carrying an object argument.
 */
namespace FoodJournal.Interfaces
{
    public interface IActionCell
    {
        event System.EventHandler<object> PrimaryEventRaised;
        event System.EventHandler<object> SecondaryEventRaised;
    }
}
