using Xamarin.Forms;

namespace FoodJournal.Controls
{
    /// <summary>
    /// A round image button; the pressed and ripple colors belong to the platform look and are
    /// kept only.
    /// </summary>
    public class FloatingActionButtonView : ImageButton
    {
        public string ImageName
        {
            get => (Source as FileImageSource)?.File;
            set => Source = ImageSource.FromFile(value);
        }

        public Color ColorNormal
        {
            get => BackgroundColor;
            set => BackgroundColor = value;
        }

        public Color ColorPressed { get; set; }

        public Color ColorRipple { get; set; }

        public FloatingActionButtonView()
        {
            WidthRequest = HeightRequest = 56;
            CornerRadius = 28;
            Padding = 16;
            Margin = 16;
        }
    }
}
