/*
 * Declares what an Android view pager must support: toggling paging and binding a carousel
 * control.
 */
using CarouselView.FormsPlugin.Abstractions;

namespace CarouselView.FormsPlugin.Android
{
    public interface IViewPager
    {
        void SetPagingEnabled(bool enabled);

        void SetElement(CarouselViewControl element);
    }
}
