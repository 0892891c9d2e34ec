using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using FoodJournal.BL.Pictures;
using FoodJournal.Extensions;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FoodJournal.Messages;
using FoodJournal.MvvmHelpers;
using FoodJournal.Resources;
using Xamarin.Forms;
using Entry = FoodJournal.Framework.Models.Entry;

namespace FoodJournal.Models
{
    /// <summary>
    /// One row of a meal or workout list. Rows are equal when they have the same type, date, period
    /// and shown content, so a list refresh keeps the rows that did not change.
    /// </summary>
    public abstract class EntryModel : BaseModel
    {
        protected EntryModel(DateTime date, Period period)
        {
            Date = date;
            Period = period;
        }

        public DateTime Date { get; }
        public Period Period { get; }

        /// <summary>
        /// The shown content compared by Equals; null for rows without content.
        /// </summary>
        protected virtual object Content => null;

        public override bool Equals(object obj)
        {
            return obj is EntryModel other && other.GetType() == GetType() && other.Date == Date && other.Period == Period && Equals(other.Content, Content);
        }

        public override int GetHashCode()
        {
            return (GetType(), Date, Period, Content).GetHashCode();
        }
    }

    /// <summary>
    /// A food entry: caption, amount, the selected nutrient's value with a bar relative to the
    /// largest entry of the meal, and optionally the values of all selected nutrients.
    /// </summary>
    public class EntryModelFoodItem : EntryModel
    {
        readonly List<NutritionPoint> properties;
        readonly NutritionPoint totalProperty;

        public EntryModelFoodItem(Entry entry, List<NutritionPoint> properties, NutritionPoint totalProperty, float? highAmount)
            : base(entry.Date, entry.Period)
        {
            Entry = entry;
            this.properties = properties;
            this.totalProperty = totalProperty;
            Recalc(highAmount);
        }

        public Entry Entry { get; protected set; }
        public string Caption { get; private set; }
        public string Amount { get; private set; }
        public List<Tuple<NutritionPoint, float?>> AmountList { get; private set; }
        public string OnePropertyAmount { get; private set; }
        public bool ShowBar { get; private set; }
        public GridLength BarColumnWidth { get; private set; }
        public GridLength BarColumnWidthInverse { get; private set; }
        public ImageSource Thumbnail => PictureService.GetItemThumbnail(Entry.Image, Entry.Picture);

        public ICommand DeleteEntryCommand => new SafeCommand(Delete);

        /// <summary>
        /// The same Entry object with the same texts; a reloaded day has new Entry objects, whose
        /// rows replace the old ones.
        /// </summary>
        protected override object Content => Tuple.Create(Entry, $"{Caption}|{Amount}|{Entry.Image}|{Entry.Picture}|{string.Join(",", AmountList?.Select(a => a.Item2) ?? Enumerable.Empty<float?>())}");

        /// <summary>
        /// Reads the entry again and sizes the bar against highAmount, e.g. 150 of 600 fills a
        /// quarter.
        /// </summary>
        public void Recalc(float? highAmount)
        {
            Caption = Entry.Text;
            Amount = Entry.TotalAmount.ToString();
            AmountList = properties?.Select(p => Tuple.Create(p, Entry.GetPropertyValue(p))).ToList();
            var value = totalProperty == NutritionPoint.None ? null : Entry.GetPropertyValue(totalProperty);
            OnePropertyAmount = value.ToUIString();
            ShowBar = value > 0 && highAmount > 0;
            var ratio = ShowBar ? Math.Min(1, value.Value / highAmount.Value) : 0;
            BarColumnWidth = new GridLength(ratio, GridUnitType.Star);
            BarColumnWidthInverse = new GridLength(1 - ratio, GridUnitType.Star);
            // An empty name tells the bindings that every property changed.
            OnPropertyChanged(string.Empty);
        }

        protected virtual void Delete()
        {
            Session.RecordEvent("Entry.Delete");
            Storage.DeleteEntry(Entry);
            PeriodMessage.SendContentsChanged(Date, Period, "Entry_Deleted");
        }
    }

    /// <summary>
    /// A recipe in the recipe list, shown like a food entry of the recipe's yield.
    /// </summary>
    public class EntryModelRecipe : EntryModelFoodItem
    {
        public EntryModelRecipe(Recipe recipe, NutritionPoint property)
            : base(MakeEntry(recipe), null, property, null)
        {
            Recipe = recipe;
        }

        public Recipe Recipe { get; }

        public void Recalc()
        {
            Entry = MakeEntry(Recipe);
            Recalc(null);
        }

        static Entry MakeEntry(Recipe recipe)
        {
            var entry = new Entry(recipe.Text) { Item = recipe, Image = recipe.Image, Picture = recipe.Picture };
            entry.SetAmountAndScale(recipe.Yield, 1);
            return entry;
        }

        protected override void Delete()
        {
            Session.RecordEvent("Recipe.Delete");
            Storage.DeleteRecipe(Recipe);
            DataMessage.Send(DataMessage.Message.DataFileChanged, DataMessage.DataFile.Recipes, false);
        }
    }

    /// <summary>
    /// The meal time row; a new time is stored at once.
    /// </summary>
    public class EntryModelTime : EntryModel
    {
        TimeSpan mealTime;

        public EntryModelTime(DateTime date, Period period, TimeSpan time)
            : base(date, period)
        {
            mealTime = time;
        }

        public TimeSpan MealTime
        {
            get => mealTime;
            set
            {
                if (mealTime == value) return;
                mealTime = value;
                Storage.SetPeriodTime(Date, Period, value);
                OnPropertyChanged(nameof(MealTime));
            }
        }

        protected override object Content => mealTime;
    }

    /// <summary>
    /// The meal note row; deleting it clears the note.
    /// </summary>
    public class EntryModelNote : EntryModel
    {
        public EntryModelNote(DateTime date, Period period, string note)
            : base(date, period)
        {
            Note = note;
        }

        public string Note { get; }

        public ICommand DeleteEntryCommand => new SafeCommand(() =>
        {
            Session.RecordEvent("Note.Delete");
            Storage.SetPeriodNote(Date, Period, null);
            PeriodMessage.SendContentsChanged(Date, Period, "Note_Deleted");
        });

        protected override object Content => Note;
    }

    public class EntryModelAd : EntryModel
    {
        public EntryModelAd(DateTime date, Period period) : base(date, period) { }
    }

    public class EntryModelAdd : EntryModel
    {
        public EntryModelAdd(DateTime date, Period period) : base(date, period) { }
    }

    public class EntryModelNothingSelected : EntryModel
    {
        public EntryModelNothingSelected(DateTime date, Period period) : base(date, period) { }
    }

    /// <summary>
    /// A workout row: exercise, minutes and the energy burned in the user's energy unit.
    /// </summary>
    public class EntryModelWorkout : EntryModel
    {
        public EntryModelWorkout(Workout workout)
            : base(workout.Date, Period.Exercise)
        {
            Workout = workout;
            Caption = workout.Text;
            Amount = $"{workout.Minutes.ToUIString()} {AppResources.minutes}";
            OnePropertyAmount = (UserSettings.EnergyUnit == EnergyUnit.Kj ? workout.Calories / Conversion.kCalPerKj : workout.Calories).ToUIString();
        }

        public Workout Workout { get; }
        public string Caption { get; }
        public string Amount { get; }
        public string OnePropertyAmount { get; }
        public ImageSource Thumbnail => Workout.Icon.ToString().ToLower().GetOne();

        public ICommand DeleteEntryCommand => new SafeCommand(() =>
        {
            Session.RecordEvent("Workout.Delete");
            Storage.DeleteWorkout(Workout);
            PeriodMessage.SendContentsChanged(Date, Period, "Workout_Deleted");
        });

        protected override object Content => Tuple.Create(Workout, $"{Caption}|{Amount}|{OnePropertyAmount}");
    }
}
