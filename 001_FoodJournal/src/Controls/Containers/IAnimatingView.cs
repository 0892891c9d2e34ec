/*
 * Lets a view report its height for a given width ahead of layout.
 */
namespace FoodJournal.Controls.Containers
{
    public interface IAnimatingView
    {
        double GetTargetHeight(double width);
    }
}
