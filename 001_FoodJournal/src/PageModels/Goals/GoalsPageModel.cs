using System;
using System.Linq;
using System.Windows.Input;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Models;
using FoodJournal.Messages;
using FoodJournal.Models;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.PageModels.Settings;
using FoodJournal.Resources;

namespace FoodJournal.PageModels.Goals
{
    /// <summary>
    /// Personal goal, target date and daily nutrition targets, read from and saved to the user
    /// settings. Choosing another goal goes through the onboarding steps of that goal.
    /// </summary>
    public class GoalsPageModel : BasePageModel
    {
        ObservableList<NutritionRowModel> dailyTargetList;

        public string PersonalGoalText => UserSettings.OnboardingGoalText;

        public bool IsGoalDateVisible => UserSettings.GoalDate != DateTime.MinValue;

        public DateTime GoalDate => UserSettings.GoalDate;

        public ObservableList<NutritionRowModel> DailyTargetList
        {
            get { return dailyTargetList; }
            set
            {
                if (Equals(dailyTargetList, value))
                    return;

                dailyTargetList = value;
                RaisePropertyChanged(nameof(IsNutritionlistEmpty));
                RaisePropertyChanged(nameof(DailyTargetList));
            }
        }

        public bool IsNutritionlistEmpty => DailyTargetList == null || DailyTargetList.Count == 0;

        public ICommand ChooseGoalCommand => SafePushPageModelCommand<SelectOnboardingGoalPageModel>(null);

        public ICommand AddTargetCommand => SafePushPageModelCommand<SelectNutritionsPageModel>(null, true);

        public ICommand RemoveDailyTargetCommand => new SafeCommand<NutritionRowModel>(ExecuteRemoveDailyTargetCommand);

        public override void Init(object initData)
        {
            DailyTargetList = MakeDailyTargetList(UserSettings);
        }

        /// <summary>
        /// Another goal may have been chosen while this page was hidden, so everything is read again.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            DailyTargetList = MakeDailyTargetList(UserSettings);
            RaisePropertyChanged(nameof(PersonalGoalText));
            RaisePropertyChanged(nameof(IsGoalDateVisible));
            RaisePropertyChanged(nameof(GoalDate));
        }

        public override void ReverseInit(object returnedData)
        {
            if (returnedData is Tuple<NutritionPoint> added)
            {
                UserSettings.AddSelectedProperty(added.Item1);
                SaveChanges();
                DailyTargetList = MakeDailyTargetList(UserSettings);
            }
        }

        async void ExecuteRemoveDailyTargetCommand(NutritionRowModel model)
        {
            Session.RecordEvent("Goals.RemoveDailyTarget");

            if (!await DisplayAlert(String.Format(AppResources.Alert_RemoveItem, model.Caption), AppResources.Alert_ItemWillBeRemoved, AppResources.Ok, AppResources.Cancel))
                return;

            RemoveDailyTarget(UserSettings, model.Property);
            DailyTargetList = MakeDailyTargetList(UserSettings);
        }

        /// <summary>
        /// One row per daily goal. A row shows its goal as a value per 100 g at 100 g, so the value
        /// typed in is the goal itself, and it is saved at once.
        /// </summary>
        public static ObservableList<NutritionRowModel> MakeDailyTargetList(UserSettings settings)
        {
            return new ObservableList<NutritionRowModel>(
                settings.DailyGoals.Where(g => g.NutritionPoint != NutritionPoint.None)
                    .Select(g => new NutritionRowModel(g.NutritionPoint, g.Goal, 100f, row => { g.Goal = row.Per100Gram; SaveChanges(); }, false, false, null)));
        }

        /// <summary>
        /// When the removed nutrient was the daily total, the total moves to the first remaining one.
        /// </summary>
        public static void RemoveDailyTarget(UserSettings settings, NutritionPoint property)
        {
            settings.DeleteProperty(property);
            if (settings.SelectedNutritionPoint == property)
                settings.SelectedNutritionPoint = settings.SelectedProperties.FirstOrDefault() ?? NutritionPoint.None;
            SaveChanges();
        }

        static void SaveChanges()
        {
            IOCContainer.Resolve<ILocalStorage>().SaveUserSettings();
            DataMessage.Send(DataMessage.Message.DataFileChanged, DataMessage.DataFile.Settings, false);
        }
    }
}
