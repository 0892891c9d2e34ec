/*
 * An Image subclass that adds nothing beyond an empty constructor.
 */
using Xamarin.Forms;

namespace FoodJournal.Controls
{
    public class ImageCircle : Image
    {
        public ImageCircle() { }
    }
}
