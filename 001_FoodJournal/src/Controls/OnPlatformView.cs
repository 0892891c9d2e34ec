/*
 * A ContentView whose Content is set through per-platform properties. Only a property that matches
 * the running platform writes Content. On any other platform a property ignores the value it is
 * given and reads back null.
 */
using Xamarin.Forms;

namespace FoodJournal.Controls
{
    public class OnPlatformView: ContentView
    {
        public View iOS
        {
            get => Device.RuntimePlatform == Device.iOS ? Content : null;
            set
            {
                // The comparison uses the getter, which is null off iOS. Assigning a view there
                // stores nothing but still raises PropertyChanged, and assigning null does
                // nothing.
                if (Equals(iOS, value)) return;
                if (Device.RuntimePlatform == Device.iOS)
                    Content = value;	
                OnPropertyChanged(nameof(iOS));
            }
        }

        public View Android
        {
            get => Device.RuntimePlatform == Device.Android ? Content : null;
            set
            {
                if (Equals(Android, value)) return;
                if (Device.RuntimePlatform == Device.Android)
                    Content = value;
                OnPropertyChanged(nameof(Android));
            }
        }

        public View Windows
        {
            get => Device.RuntimePlatform == Device.UWP ? Content : null;
            set
            {
                if (Equals(Windows, value)) return;
                if (Device.RuntimePlatform == Device.UWP)
                    Content = value;
                OnPropertyChanged(nameof(Windows));
            }
        }

        /// <summary>
        /// This property covers both Android and UWP. If both Android and AndroidWindows are set,
        /// whichever assignment runs last decides Content.
        /// </summary>
        public View AndroidWindows
        {
            get => Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.UWP ? Content : null;
            set
            {
                if (Equals(AndroidWindows, value)) return;
                if (Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.UWP)
                    Content = value;
                OnPropertyChanged(nameof(AndroidWindows));
            }
        }
    }
}
