/*
 * Selectable exercise whose caption is its text in the given height unit. It is never locked or
 * high quality, and its thumbnail comes from the icon's lowercased name.
 */
using FoodJournal.Framework.Models;
using Xamarin.Forms;
using FoodJournal.Helpers;
using FoodJournal.Framework.Enums;
using FoodJournal.Extensions;

namespace FoodJournal.Models
{
    public class SelectableExerciseModel : SelectableItemModel
    {
        public Exercise Exercise;
        private bool _IsNewItem;

        public SelectableExerciseModel(Exercise exercise, bool IsNewItem, HeightUnit HeightUnit)
            : base(null, exercise.GetText(HeightUnit), false)
        {
            this.Exercise = exercise;
            this.IsNewItem = IsNewItem;
        }

        public bool IsLocked => false;
        public bool IsNewItem {
            get => _IsNewItem;
            set {
                if (_IsNewItem == value) return;
                _IsNewItem = value;
                OnPropertyChanged(nameof(IsNewItem));
            }
        }
        public bool IsHighQuality => false;
        public ImageSource Thumbnail => Exercise.Icon.ToString().ToLower().GetOne();
    }
}
