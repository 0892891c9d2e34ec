/*
 * Code-behind for a content view whose layout is defined in XAML; it adds no logic beyond loading
 * that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FoodJournal.Framework.AttachedProperties;
using FoodJournal.Helpers;

namespace FoodJournal.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LongRunningActionPopup : ContentView
    {
        public LongRunningActionPopup()
        {
            // Builds the child elements declared in the paired XAML.
            InitializeComponent();
        }
    }
}
