using System;
using System.Collections.Generic;
using System.Linq;
using FoodJournal.Extensions;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FoodJournal.Helpers;

namespace FoodJournal.Models
{
    /// <summary>
    /// The workouts of one day, as MealViewModel holds a meal: workout rows, an ad row for free
    /// users and, when inline, the add row. Unchanged rows keep their instances on refresh.
    /// </summary>
    public class WorkoutDayModel : BaseCollectionModel<EntryModel>
    {
        readonly bool inline;
        string totalAmount;

        public WorkoutDayModel(DateTime date, bool inline)
        {
            Date = date;
            this.inline = inline;
            RefreshData(refreshExpanded: true);
        }

        public DateTime Date { get; }
        public string Caption => LocalizationUtils.GetDateCaption(Date) + ", " + Date.ToDateUIString();

        /// <summary>
        /// Energy burned on the day in the user's energy unit.
        /// </summary>
        public string TotalAmount
        {
            get => totalAmount;
            set
            {
                if (totalAmount == value) return;
                totalAmount = value;
                OnPropertyChanged(nameof(TotalAmount));
            }
        }

        /// <summary>
        /// The total is always recalculated; the rows only when refreshExpanded.
        /// </summary>
        public void RefreshData(bool refreshExpanded)
        {
            var workouts = Storage.GetDateWorkouts(Date);
            var energy = UserSettings.EnergyUnit == EnergyUnit.Kj ? NutritionPoint.KiloJoule : NutritionPoint.Calories;
            // Storage counts exercise against intake, so its total is negative.
            TotalAmount = (-Storage.GetPeriodPropertyValue(Date, Period.Exercise, energy).Total).ToUIString();
            if (!refreshExpanded)
                return;

            var list = new List<EntryModel>(workouts.Select(w => new EntryModelWorkout(w)));
            if (list.Count > 0 && !AppStats.IsPremium && AppStats.CurrentBannerLevel == 2)
                list.Add(new EntryModelAd(Date, Period.Exercise));
            if (inline)
            {
                if (list.Count == 0)
                    list.Add(new EntryModelNothingSelected(Date, Period.Exercise));
                list.Add(new EntryModelAdd(Date, Period.Exercise));
            }
            this.MergeOneChange(list, (one, two) => one.Equals(two), model => model, "Workout");
        }

        public void ReleaseResources()
        {
            Clear();
        }
    }
}
