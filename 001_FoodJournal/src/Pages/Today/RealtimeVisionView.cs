/*
 * Defines a view with two bindable properties, a request counter and a frame-report command,
 * through which bound code and the platform renderer exchange camera frames.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace FoodDetection.Controls.RealtimeVisionView
{
    /// <summary>
    /// Live camera view; the platform renderer hands one frame to ReportFrameCommand each time
    /// RequestNr changes.
    /// </summary>
    public class RealtimeVisionView : View
    {
        /// <summary>
        /// Starts at 0, so the first frame request is any change away from 0.
        /// </summary>
        public static readonly BindableProperty RequestNrProperty = BindableProperty.Create(nameof(RequestNr), typeof(int), typeof(RealtimeVisionView), 0);
        /// <summary>
        /// Has no default, so it is null until bound.
        /// </summary>
        public static readonly BindableProperty ReportFrameCommandProperty = BindableProperty.Create(nameof(ReportFrameCommand), typeof(ICommand), typeof(RealtimeVisionView));

        /// <summary>
        /// Reads and writes the RequestNrProperty bindable value, so bindings and renderers see
        /// each change.
        /// </summary>
        public int RequestNr
        {
            get { return (int)GetValue(RequestNrProperty); }
            set { SetValue(RequestNrProperty, value); }
        }

        public ICommand ReportFrameCommand
        {
            get { return (ICommand)GetValue(ReportFrameCommandProperty); }
            set { SetValue(ReportFrameCommandProperty, value); }
        }
    }
}
