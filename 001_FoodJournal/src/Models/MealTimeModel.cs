/*
 * Binds one meal period and its time of day, and raises notices for the caption and the null-time
 * flag whenever either one changes. A zero time stands for no time chosen. Tapping the null button
 * logs the tap and then fills in 13:00.
 */
using System;
using System.Windows.Input;
using FoodJournal.Framework.Enums;
using FoodJournal.Helpers;
using FoodJournal.MvvmHelpers;
using Xamarin.Forms;

namespace FoodJournal.Models
{
    public class MealTimeModel : BaseModel
    {
		private Period _Period;
		private TimeSpan _Time;

		#region === Properties ===

		public string Caption => _Period.GetLocalizedText();
		public Period Period
		{
			get => _Period;
			set
			{
                if (_Period == value) return;
				_Period = value;
				OnPropertyChanged(nameof(Caption));
				OnPropertyChanged(nameof(Period));
			}
		}
		public TimeSpan Time {
			get => _Time;
			set
            {
                if (_Time.Equals(value)) return;
                _Time = value;
                OnPropertyChanged(nameof(IsNullTime));
				OnPropertyChanged(nameof(Time));
            }
		}
        /// <summary>
        /// TimeSpan.Zero doubles as unset, so a meal at exactly midnight also reads as null.
        /// </summary>
        public bool IsNullTime => Time == TimeSpan.Zero;

        #endregion

        public ICommand NullButtonTappedCommand => new SafeCommand(ExecuteNullButtonTapped);
        private void ExecuteNullButtonTapped()
        {
            Session.RecordEvent("MealTime.NullButtonTapped");
            Time = new TimeSpan(13, 0, 0); // 1PM
            OnPropertyChanged(nameof(IsNullTime));
        }
    }
}
