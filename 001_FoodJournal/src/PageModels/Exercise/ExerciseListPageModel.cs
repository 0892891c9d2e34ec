using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using FoodJournal.Framework.Models;
using FoodJournal.Models;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.Resources;
using FoodJournal.Services;

namespace FoodJournal.PageModels.Exercise
{
    /// <summary>
    /// Exercise picker: recent exercises first, then the common ones, filtered by the typed text,
    /// which also offers a new exercise of that name. The picked exercise opens as a new workout.
    /// </summary>
    public class ExerciseListPageModel : BasePageModel
    {
        string searchText = "";
        List<SelectableExerciseModel> items;

        public string SearchText
        {
            get { return searchText; }
            set
            {
                if (string.Equals(searchText, value, StringComparison.Ordinal))
                    return;

                searchText = value ?? "";
                RaisePropertyChanged(nameof(SearchText));
                Refresh();
            }
        }

        public List<SelectableExerciseModel> Items
        {
            get { return items; }
            set
            {
                items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        public ICommand ItemSelectedCommand => new SafeCommand<SelectableExerciseModel>(ExecuteItemSelectedCommand);

        public override void Init(object initData)
        {
            Refresh();
        }

        /// <summary>
        /// The saved workout comes back from the workout page, and this picker closes with it.
        /// </summary>
        public override void ReverseInit(object returnedData)
        {
            SafePopPageModel(returnedData, false);
        }

        /// <summary>
        /// An exercise shows once, under its first caption, whether recent or common.
        /// </summary>
        void Refresh()
        {
            var unit = UserSettings.HeightUnit;
            var text = SearchText.Trim();
            var list = new List<SelectableExerciseModel>();
            if (text.Length > 0)
                list.Add(new SelectableExerciseModel(new Framework.Models.Exercise(new Workout(text)), true, unit) { Caption = string.Format("{0} {1}", text, AppResources.NewItemSuffix) });

            var captions = new HashSet<string>();
            foreach (var exercise in Storage.GetRecentExercises().Concat(Exercises.GetCommonExercises()))
            {
                var caption = exercise.GetText(unit);
                if (caption.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0 && captions.Add(caption))
                    list.Add(new SelectableExerciseModel(exercise, false, unit));
            }
            Items = list;
        }

        void ExecuteItemSelectedCommand(SelectableExerciseModel item)
        {
            Session.RecordEvent("ExerciseList.ItemSelected", item.IsNewItem ? "New" : "Existing");
            SafePushPageModel<WorkoutPageModel>(new TransportEntryModel(new Workout(item.Exercise, UserSettings.HeightUnit), true));
        }
    }
}
