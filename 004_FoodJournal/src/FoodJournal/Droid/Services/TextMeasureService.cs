/*
 * Measures how tall text would be when laid out in an Android TextView at a given pixel font size
 * and maximum width; it is registered as a Xamarin.Forms dependency service.
 */
using FoodJournal.Interfaces;

using Android.App;
using Android.Widget;
using Android.Views;
using Android.Util;

[assembly: Xamarin.Forms.Dependency(typeof(FoodJournal.Droid.Services.TextMeasureService))]
namespace FoodJournal.Droid.Services
{
	public class TextMeasureService : ITextMeasureService
	{
        public double MeasureTextHeight(string Text, double Width, double FontSize)
        {
            // A throwaway TextView is built on the application context and disposed after one
            // measurement.
            using (var c = new TextView(Android.App.Application.Context))
            {
                c.SetText(Text, TextView.BufferType.Normal);
                c.SetTextSize(ComplexUnitType.Px, (float)FontSize);
                // AtMost makes the text wrap at Width, and an Unspecified height lets the view
                // grow to fit every line, so MeasuredHeight is the full wrapped height in pixels.
                int widthMeasureSpec = View.MeasureSpec.MakeMeasureSpec((int)Width, MeasureSpecMode.AtMost);
                int heightMeasureSpec = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
                c.Measure(widthMeasureSpec, heightMeasureSpec);
                return c.MeasuredHeight;
            }
        }
	}
}
