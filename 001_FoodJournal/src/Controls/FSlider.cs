/*
 * A Slider with TouchUp and ScrollChanged events that can be raised only through the explicitly
 * implemented IFSlider interface, so whatever fires them must first cast the slider to IFSlider.
 */
using System;
using Xamarin.Forms;

namespace FoodJournal.Controls
{
    public interface IFSlider
    {
        void RaiseTouchUp();
        void RaiseScrollChanged();
    }

    public class FSlider : Slider, IFSlider
    {
        public event EventHandler TouchUp;
        public event EventHandler ScrollChanged;

        void IFSlider.RaiseTouchUp()
        {
            TouchUp?.Invoke(this, EventArgs.Empty);
        }

        void IFSlider.RaiseScrollChanged()
        {
            ScrollChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
