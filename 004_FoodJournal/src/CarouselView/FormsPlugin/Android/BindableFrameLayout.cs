/*
 * Turns a Xamarin.Forms view into a native Android view laid out at a given size, and gives a
 * Java-object wrapper for a binding context.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using CarouselView.FormsPlugin.Android;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using static Android.Views.View;
using FrameLayout = Android.Widget.FrameLayout;

namespace CarouselView.FormsPlugin.Android
{
    public class Tag : Java.Lang.Object
    {
        public object BindingContext { get; set; }
    }
    public static class ViewExtensions
    {
        public static global::Android.Views.View ToAndroid(this View view, Rectangle size)
        {
            // A new renderer is created and attached to the view on each call, and the native view
            // is then taken from that renderer.
            Platform.SetRenderer(view, Platform.CreateRenderer(view));
            var vRenderer = Platform.GetRenderer(view);
            var renderer = vRenderer.View;
            vRenderer.Tracker.UpdateLayout();
            var layoutParams = new global::Android.Views.ViewGroup.LayoutParams((int)size.Width, (int)size.Height);
            renderer.LayoutParameters = layoutParams;

            view.Layout(size);
            // The native view is laid out at its origin from the Forms WidthRequest and
            // HeightRequest, not from the rectangle passed in.
            renderer.Layout(0, 0, (int)view.WidthRequest, (int)view.HeightRequest);

            return renderer;
        }
    }
}
