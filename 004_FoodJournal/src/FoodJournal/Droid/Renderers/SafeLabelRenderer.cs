/*
 * Replaces the default label renderer so that an exception thrown while a label property change is
 * applied is caught and logged as a warning instead of propagating. The warning carries a
 * description of where it happened: the label's text, its binding context and every element in its
 * parent chain.
 */
using FoodJournal.Framework.Logging;
using System;
using System.ComponentModel;
using Android.Content;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

using AView = Android.Views.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Label), typeof(FoodJournal.Droid.Renderers.SafeLabelRenderer))]
namespace FoodJournal.Droid.Renderers
{
    public class SafeLabelRenderer : LabelRenderer
    {
        public SafeLabelRenderer() { }

        public SafeLabelRenderer(Context context) : base(context) { }  

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                base.OnElementPropertyChanged(sender, e);
            }
            catch(Exception ex)
            {
                // Concatenating onto a null string in C# yields just the appended text, so s needs
                // no initial empty value.
                String s = null;

                try
                {
                    if(Element.BindingContext!=null)
                    {
                        s = Element.BindingContext.ToString() + " ";
                    }

                    // Walks from the label up through each parent to the root, appending each
                    // element's ToString, e.g. "Label StackLayout ContentPage ".
                    for(var p = Element; p!=null; p=p.Parent)
                    {
                        s = s + p.ToString() + " ";
                    }

                    s = Element.Text + ":" + s;
                }
                catch (Exception xx)
                {
                    // If building the description throws, that exception's message is logged in
                    // its place, so the original error is still reported.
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
