/*
 * Hides the soft keyboard of the current activity.
 */
using Android.Content;
using Android.Views.InputMethods;
using FoodJournal.Framework.Interfaces;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(FoodJournal.Droid.Services.KeyboardUtil))]
namespace FoodJournal.Droid.Services
{
    public class KeyboardUtil : IKeyboardUtil
    {
        public void Hide()
        {
            var activity = CrossCurrentActivity.Current.Activity;
            var input = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            // Uses the window's decor view token, so whichever view has focus in that window loses
            // its keyboard.
            input.HideSoftInputFromWindow(activity.Window.DecorView.WindowToken, HideSoftInputFlags.None);
        }
    }
}
