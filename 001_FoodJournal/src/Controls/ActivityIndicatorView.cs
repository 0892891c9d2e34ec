/*
 * Shows a white activity indicator as its whole content and passes IsRunning straight through to
 * that indicator.
 */
using Xamarin.Forms;

namespace FoodJournal.Controls
{
    public class ActivityIndicatorView : ContentView
    {
        private readonly ActivityIndicator indicator = new ActivityIndicator { Color = Color.White };

        public bool IsRunning
        {
            get => indicator.IsRunning;
            set => indicator.IsRunning = value;
        }

        public ActivityIndicatorView()
        {
            Content = indicator;
        }
    }
}
