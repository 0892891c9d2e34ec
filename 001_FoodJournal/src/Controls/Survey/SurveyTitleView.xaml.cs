/*
 * A XAML-built stack layout that, as an animating view, reports the height its label's text needs
 * at a given width.
 */
using FoodJournal.Controls.Containers;
using FoodJournal.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Controls.Survey
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyTitleView : StackLayout, IAnimatingView
    {
        public SurveyTitleView()
        {
            InitializeComponent();
        }

        public double GetTargetHeight(double width)
        {
            const double paddings = 5d + 5d;
            // Measures via the platform text service at width minus 10 (200 becomes 190), then
            // adds 15 to the measured height.
            return DependencyService.Get<ITextMeasureService>()
                    .MeasureTextHeight(label.Text, width - paddings, label.FontSize) + 15d;
        }
    }
}
