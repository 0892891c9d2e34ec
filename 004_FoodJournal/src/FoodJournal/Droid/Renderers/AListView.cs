/*
 * An Android ListView subclass that adds no behaviour of its own; its only override, Dispose,
 * passes straight through to the base class.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AView = Android.Views.View;

namespace FoodJournal.Droid.Renderers
{
    public class AListView : ListView
    {
        public AListView(Context context) : base(context)
        { }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
