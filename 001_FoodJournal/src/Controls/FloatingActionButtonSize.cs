/*
 * Two named sizes for a floating action button: Normal and Mini.
 */
namespace FoodJournal.Controls
{
    public enum FloatingActionButtonSize
    {
        Normal,
        Mini
    }
}
