/*
 * Exposes, as one observable list, the items of whichever of five source lists gets filled for the
 * running platform. The constructor creates the five lists and watches each with OnInitialize. The
 * first change that arrives picks a list through Setup, which copies that list's items in and then
 * forwards its later adds, removes and other changes. Only the list for the current platform ends
 * the watching, while AllPlatforms and, on iOS or UWP, iOS_UWP are mirrored without ending it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace FoodJournal.Helpers
{
    public class OnPlatformList<T> : ObservableCollection<T>
    {

        ObservableCollection<T> _iOS;
        public ObservableCollection<T> iOS
        {
            get => _iOS;

            private set
            {
                // Raises PropertyChanged only for a different instance; these setters are private
                // and run just in the constructor.
                if (_iOS == value || Equals(_iOS, value))
                    return;

                _iOS = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(iOS)));

            }
        }

        ObservableCollection<T> _Android;
        public ObservableCollection<T> Android
        {
            get => _Android;

            private set
            {
                if (_Android == value || Equals(_Android, value))
                    return;

                _Android = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Android)));

            }
        }

        ObservableCollection<T> _Windows;
        public ObservableCollection<T> UWP
        {
            get => _Windows;

            private set
            {
                if (_Windows == value || Equals(_Windows, value))
                    return;

                _Windows = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UWP)));
            }
        }

        ObservableCollection<T> _allPlatforms;
        public ObservableCollection<T> AllPlatforms
        {
            get => _allPlatforms;

            private set
            {
                if (_allPlatforms == value || Equals(_allPlatforms, value))
                    return;

                _allPlatforms = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AllPlatforms)));
            }
        }


        ObservableCollection<T> _iOSUWP;
        public ObservableCollection<T> iOS_UWP
        {
            get => _iOSUWP;

            private set
            {
                if (_iOSUWP == value || Equals(_iOSUWP, value))
                    return;

                _iOSUWP = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(iOS_UWP)));
            }
        }


        public OnPlatformList()
        {

            iOS = new ObservableCollection<T>();
            Android = new ObservableCollection<T>();
            UWP = new ObservableCollection<T>();
            AllPlatforms = new ObservableCollection<T>();
            iOS_UWP = new ObservableCollection<T>();

            // Until a list changes, this collection stays empty; the first change to any watched
            // list goes to OnInitialize.
            iOS.CollectionChanged += OnInitialize;
            Android.CollectionChanged += OnInitialize;
                UWP.CollectionChanged += OnInitialize;

                AllPlatforms.CollectionChanged += OnInitialize;
                iOS_UWP.CollectionChanged += OnInitialize;
        }

        /// <summary>
        /// Runs after the change is applied, so Setup sees the item that triggered it. Example: on
        /// Android the first Add to Android calls Setup(Android), which copies that one item, sets
        /// done and unsubscribes every list; later adds reach the Setup handler instead.
        /// </summary>
        void OnInitialize(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
                var done = false;

                // AllPlatforms is mirrored on any platform but does not set done, so the other
                // lists stay watched and a later change to the platform's own list calls Setup
                // again, adding its items alongside.
                if (sender == AllPlatforms)
                    Setup(AllPlatforms);


                if ((Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.UWP))
                {
                   

                if (sender == iOS_UWP)
                        Setup(iOS_UWP);

                }


                // Changes to a list for another platform fall through every branch and are
                // ignored.
                if (Device.RuntimePlatform == Device.iOS && sender == iOS)
                {
                    Setup(iOS);
                    done = true;
                }
                else if (Device.RuntimePlatform == Device.Android && sender == Android)
                {
                    Setup(Android);
                    done = true;
                }
                else if (Device.RuntimePlatform == Device.UWP && sender == UWP)
                {
                    Setup(UWP);
                    done = true;
                }

                if (done)
                {
                    iOS.CollectionChanged -= OnInitialize;
                    Android.CollectionChanged -= OnInitialize;
                    UWP.CollectionChanged -= OnInitialize;

                    AllPlatforms.CollectionChanged -= OnInitialize;
                    iOS_UWP.CollectionChanged -= OnInitialize;
                }
               
            }


            /// <summary>
            /// The list most recently passed to Setup; the reset branch rebuilds from it.
            /// </summary>
            ObservableCollection<T> realData;

            void Setup(ObservableCollection<T> data)
            {

               realData = data;
               // Only the handler below follows this list from now on, so later adds are not set up again.
               data.CollectionChanged -= OnInitialize;

                    // base.Add copies the items already present, including the one whose addition
                    // triggered this call.
                    foreach (var item in data)
                        base.Add(item);

            data.CollectionChanged += delegate (object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:

                        // Add and Remove go through this collection's own methods, so its
                        // observers receive matching notifications; Remove drops the first equal
                        // item.
                        foreach (var added in e.NewItems.Cast<T>())
                            Add(added);

                        break;

                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:

                        foreach (var removed in e.OldItems.Cast<T>())
                            Remove(removed);

                        break;

                    // Replace, Move and Reset rebuild this collection from realData by clearing it
                    // and copying every item again in order.
                    default:

                        Clear();

                        foreach (var item in realData)
                            base.Add(item);


                        break;
                }
            };
        }


        }

    }
