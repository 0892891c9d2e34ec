/*
 * Scroll direction of the carousel and shape of its page indicators.
 */
namespace CarouselView.FormsPlugin.Abstractions
{
    public enum CarouselViewOrientation
    {
        Horizontal,
        Vertical
    }
    public enum IndicatorsShape
    {
        Circle,
        Square
    }
}
