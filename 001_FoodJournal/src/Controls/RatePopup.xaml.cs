/*
 * A five-image rating control: tapping image N sets Rating to N on the bound RatePageModel and
 * repaints all five images, so every image up to the rating shows ImageOn's source and the rest
 * show ImageOff's. The image elements exist only after InitializeComponent, so BindEvents must run
 * after it.
 */
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls
{
    public partial class RatePopup
    {

        public RatePopup(object bindingContext)
        {
            InitializeComponent();
            // The context is assigned before BindEvents so that its first UpdateImages call shows
            // the model's existing Rating.
            this.BindingContext = bindingContext;
            BindEvents();
        }

        public RatePopup()
        {
            // With no context yet, the first repaint shows all five images off, because
            // UpdateImages reads a null context as rating 0.
            InitializeComponent();
            BindEvents();
        }


        public void BindEvents()
        {

            // Each handler casts BindingContext to RatePageModel, so the context must be that type
            // whenever a tap happens.
            Image1.GestureRecognizers.Add(
                new TapGestureRecognizer
                {
                    Command = new SafeCommand(() =>
                    {
                        ((RatePageModel)BindingContext).Rating = 1;
                        // Repainting right after setting Rating makes the images follow the tap.
                        UpdateImages();
                    })
                }
            );
            Image2.GestureRecognizers.Add(
                new TapGestureRecognizer
                {
                    Command = new SafeCommand(() =>
                    {
                        ((RatePageModel)BindingContext).Rating = 2;
                        UpdateImages();
                    })
                }
            );
            Image3.GestureRecognizers.Add(
                new TapGestureRecognizer
                {
                    Command = new SafeCommand(() =>
                    {
                        ((RatePageModel)BindingContext).Rating = 3;
                        UpdateImages();
                    })
                }
            );
            Image4.GestureRecognizers.Add(
                new TapGestureRecognizer
                {
                    Command = new SafeCommand(() =>
                    {
                        ((RatePageModel)BindingContext).Rating = 4;
                        UpdateImages();
                    })
                }
            );
            Image5.GestureRecognizers.Add(
                new TapGestureRecognizer
                {
                    Command = new SafeCommand(() =>
                    {
                        ((RatePageModel)BindingContext).Rating = 5;
                        UpdateImages();
                    })
                }
            );

            UpdateImages();
        }

        void UpdateImages()
        {
            // Example: rating 3 turns images 1–3 on and 4–5 off; a rating of 0 or below turns all
            // off, and one above 5 turns all on.
            var rate = BindingContext == null ? 0 : ((RatePageModel)BindingContext).Rating;
            Image1.Source = rate < 1 ? ImageOff.Source : ImageOn.Source;
            Image2.Source = rate < 2 ? ImageOff.Source : ImageOn.Source;
            Image3.Source = rate < 3 ? ImageOff.Source : ImageOn.Source;
            Image4.Source = rate < 4 ? ImageOff.Source : ImageOn.Source;
            Image5.Source = rate < 5 ? ImageOff.Source : ImageOn.Source;
        }
    }
}
