/*
 * Replaces the default list view renderer so that it creates an AListView as the native control
 * and so that an exception thrown while a list view property change is applied is logged as a
 * warning instead of propagating. The warning names the binding context and the chain of parent
 * elements.
 */
using FoodJournal.Framework.Logging;
using System;
using System.ComponentModel;
using Android.Content;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

using AView = Android.Views.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ListView), typeof(FoodJournal.Droid.Renderers.SafeListViewRenderer))]
namespace FoodJournal.Droid.Renderers
{
    public class SafeListViewRenderer : ListViewRenderer
    {
        public SafeListViewRenderer() { }

        public SafeListViewRenderer(Context context) : base(context) { }  

        /// <summary>
        /// Xamarin.Forms calls this to build the native view; returning AListView makes every Forms
        /// ListView render through that subclass.
        /// </summary>
        protected override ListView CreateNativeControl()
        {
            return new AListView(Context);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                base.OnElementPropertyChanged(sender, e);
            }
            catch(Exception ex)
            {


                // The description is built like the label renderer's, but without a text prefix,
                // since a list view has no Text.
                String s = null;

                try
                {
                    if(Element.BindingContext!=null)
                    {
                        s = Element.BindingContext.ToString() + " ";
                    }

                    for(var p = Element; p!=null; p=p.Parent)
                    {
                        s = s + p.ToString() + " ";
                    }
                }
                catch (Exception xx)
                {
                    // A failure while describing the element replaces the description, so logging
                    // still takes place.
                    s = xx.Message;
                }

                Logger.Warning(ex, "Location", s, nameof(OnElementPropertyChanged));
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
