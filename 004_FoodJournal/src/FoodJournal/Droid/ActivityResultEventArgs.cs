using System;
using Android.App;
using Android.Content;

namespace FoodJournal.Droid
{
    /// <summary>
    /// The arguments of Activity.OnActivityResult, passed on by MainActivity.ActivityResult.
    /// </summary>
    public class ActivityResultEventArgs : EventArgs
    {
        public int requestCode;
        public Result resultCode;
        public Intent data;
    }
}
