/*
 * A collection that mirrors whichever of its three per-platform lists matches the platform the app
 * is running on. The constructor creates the three lists and hooks OnInitialize to each. The first
 * change to the matching list calls Setup, which copies that list into this collection and
 * subscribes to keep it in sync. OnInitialize is then unhooked from all three lists. Changes to
 * the other lists are ignored. On a platform other than iOS, Android or UWP, setup never happens
 * and the collection stays empty.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace FoodJournal.Controls
{
    public class OnPlatformList<T> : ObservableCollection<T>
    {
        public OnPlatformList()
        {
            iOS = new ObservableCollection<T>();
            Android = new ObservableCollection<T>();
            Windows = new ObservableCollection<T>();

            iOS.CollectionChanged += OnInitialize;
            Android.CollectionChanged += OnInitialize;
            Windows.CollectionChanged += OnInitialize;
        }

        /// <summary>
        /// Runs on every change to any of the three lists until setup succeeds. A change to a list
        /// for another platform falls through with setup still false.
        /// </summary>
        private void OnInitialize(object sender, NotifyCollectionChangedEventArgs e)
        {
            var setup = false;

            if (Device.RuntimePlatform == Device.iOS && sender == iOS)
            {
                Setup(iOS);
                setup = true;
            }
            else if (Device.RuntimePlatform == Device.Android && sender == Android)
            {
                Setup(Android);
                setup = true;
            }
            else if (Device.RuntimePlatform == Device.UWP && sender == Windows)
            {
                Setup(Windows);
                setup = true;
            }

            // Unhooking makes Setup run only once, so later changes do not copy the list into this
            // collection again.
            if (setup)
            {
                iOS.CollectionChanged -= OnInitialize;
                Android.CollectionChanged -= OnInitialize;
                Windows.CollectionChanged -= OnInitialize;
            }
        }

        private void Setup(ObservableCollection<T> data)
        {
            realData = data;
            // The change that triggered setup is already in data, so this copy includes it. The
            // sync handler is attached afterwards and does not see that change, so the item is not
            // added twice.
            foreach (var item in data)
                Add(item);

            data.CollectionChanged += (object sender, NotifyCollectionChangedEventArgs e) =>
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        foreach (T added in e.NewItems.Cast<T>())
                            Add(added);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // Remove drops the first equal item here, which may not be the same
                        // position as in the source list.
                        foreach (T removed in e.OldItems.Cast<T>())
                            Remove(removed);
                        break;
                    // Replace, Move and Reset are not mirrored step by step. The whole collection
                    // is rebuilt from realData, so order and contents match the source afterwards.
                    default:
                        Clear();
                        foreach (T item in realData)
                            Add(item);
                        break;
                }
            };
        }

        /// <summary>
        /// The per-platform list chosen by Setup. The rebuild branch of the sync handler reads from
        /// it.
        /// </summary>
        private ObservableCollection<T> realData;

        private ObservableCollection<T> _iOS;
        public ObservableCollection<T> iOS
        {
            get { return _iOS; }
            // The setter is private and is only assigned in the constructor, so callers fill the
            // existing list rather than replacing it.
            private set
            {
                if (Equals(_iOS, value)) return;
                _iOS = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(iOS)));
            }
        }

        private ObservableCollection<T> _android;
        public ObservableCollection<T> Android
        {
            get { return _android; }
            private set
            {
                if (Equals(_android, value)) return;
                _android = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Android)));
            }
        }

        private ObservableCollection<T> _windows;
        public ObservableCollection<T> Windows
        {
            get { return _windows; }
            private set
            {
                if (Equals(_windows, value)) return;
                _windows = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Windows)));
            }
        }
    }
}
