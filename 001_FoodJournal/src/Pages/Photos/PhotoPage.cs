using FoodJournal.Behaviors;
using FoodJournal.Helpers;
using FreshMvvm;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FoodJournal.Pages.Photos
{
    public partial class PhotoPage : ContentPage
    {
        public PhotoPage()
        {
            // Loads the XAML toolbar and image; their bindings resolve against BindingContext.
            InitializeComponent();
        }
    }
}
