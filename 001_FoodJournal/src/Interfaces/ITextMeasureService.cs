/*
 * Measures the height that text takes at a given width and font size.
 */
namespace FoodJournal.Interfaces
{
    public interface ITextMeasureService
    {
        double MeasureTextHeight(string Text, double Width, double FontSize);
    }
}
