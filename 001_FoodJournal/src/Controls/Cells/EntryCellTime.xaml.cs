/*
 * Shows a meal time row. Tapping it opens a time picker seeded with the bound entry's time. When
 * the picker loses focus, the picked time is written back to the entry, whether or not it changed.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using FoodJournal.BL.Pictures;
using FoodJournal.Framework.Logging;
using FoodJournal.Helpers;
using FoodJournal.Models;

namespace FoodJournal.Controls.Cells
{
    public partial class EntryCellTime
    {
        public EntryCellTime()
        {
            InitializeComponent();

            this.MealTimePicker.Unfocused += this.MealTimePicker_Unfocused;
            this.Icon.Source = PictureService.GetItemThumbnail("clock");

            this.AddBottomSeparator();
        }

        void TimePicker_OnClicked(object sender, EventArgs e)
        {
            try
            {
                var time = ((EntryModelTime) this.BindingContext).MealTime;
                Logger.Trace($"TimePicker_OnClicked {time}");
                // The time is set before Focus so the picker opens on the entry's current time. A
                // binding context that is not an EntryModelTime throws here and is only logged.
                this.MealTimePicker.SafeTime = time;
                
                this.MealTimePicker.Focus();
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, nameof(TimePicker_OnClicked));
            }
        }
        
        void MealTimePicker_Unfocused(object sender, FocusEventArgs e)
        {
            this.SaveTime();
        }

        async void SaveTime()
        {
            // Waits 100 ms before reading Time. Failures are logged, not rethrown, because an
            // async void method has no caller to catch them.
            await Task.Delay(100);
            try
            {
                ((EntryModelTime)this.BindingContext).MealTime = this.MealTimePicker.Time;
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, nameof(SaveTime));
            }
        }
    }
}
