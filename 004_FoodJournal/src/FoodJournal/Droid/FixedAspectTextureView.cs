using Android.Content;
using Android.Views;

namespace FoodJournal.Droid
{
    /// <summary>
    /// The camera preview surface of RTView. RTView sets no aspect ratio on it and uses only TextureView's own
    /// members, so it measures as a plain TextureView.
    /// </summary>
    public class FixedAspectTextureView : TextureView
    {
        public FixedAspectTextureView(Context context) : base(context)
        {
        }
    }
}
