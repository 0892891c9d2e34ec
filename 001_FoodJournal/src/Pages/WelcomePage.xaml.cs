/*
 * Shows the welcome screen and runs its entrance: on appearing it logs traces, moves the bound
 * page model's View from 0 to 1 after a short pause, widens the iOS button, then sizes the
 * transport animation. Layout and Frame1 measure changes rerun the same sizing, so it follows the
 * current element positions.
 */
using System;
using System.Threading.Tasks;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Pages.Base;
using FoodJournal.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : BasePage
    {
        protected static ISessionService Session
        {
            // Resolved from the container on every access rather than stored.
            get { return IOCContainer.Resolve<ISessionService>(); }
        }

        public WelcomePage()
        {
            InitializeComponent();

            // Both events share one handler, so the animation heights are recomputed whenever
            // either fires.
            LayoutChanged += Frame1_MeasureInvalidated;
            Frame1.MeasureInvalidated += Frame1_MeasureInvalidated;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            Session.RecordTrace("Welcome.OnAppearing", null);

            App.CheckFirstScreenOpened();
            
            await Task.Delay(200);

            // Only a View of 0 is advanced; any other value is left unchanged.
            if (((WelcomePageModel)BindingContext).View == 0)
            {
                ((WelcomePageModel)BindingContext).View = 1;
            }

            //
            // Wait for animation in binding trigger to kick in
            //
            await Task.Delay(200);

            //
            // Fix irregular button shape on IOS
            //
            if (Device.RuntimePlatform == Device.iOS)
            {
                var properWidth = GetStarted.Width + 15;
                GetStarted.WidthRequest = properWidth;
            }

            //
            // Handling of Transport animation
            //
            Frame1_MeasureInvalidated(null, null);

            Session.RecordTrace("Welcome.OnAppearing.Done", null);
        }

        void Frame1_MeasureInvalidated(object sender, EventArgs e)
        {
            // Vertical distance between the two frame-plus-label offsets; e.g. Frame1.Y 100 and
            // Welcome1.Y 20 against Frame2.Y 300 and Welcome2.Y 20 gives 320 - 120 = 200.
            var transportHeight = (Frame2.Y + Welcome2.Y) - (Frame1.Y + Welcome1.Y);
            Transport1.Height = transportHeight;
            Transport2.Height = transportHeight;
            // Begin takes the negative of that height, e.g. -200.
            Transport2.Begin = -transportHeight;
        }

        public override void DisposeResources()
        {
        }
    }
}
