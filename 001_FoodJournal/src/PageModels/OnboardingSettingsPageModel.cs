/*
 * Binds one onboarding step's controls straight to UserSettings. Most properties read and write
 * the settings object, then raise the properties that depend on the value. One such chain runs
 * from current and target weight through WeightChange and Program to DaysToGoal, ResultDate and
 * SuggestedEnergy. Init must run first, since it takes the goal and step index and attaches the
 * weight handlers. Sub-pages return through ReverseInit and the reminder popup through its closing
 * callback, and each then reloads its list from the settings. Next saves settings, runs the step's
 * hooks and either pushes the following step or runs Finish, which writes the goal and leaves
 * onboarding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using FoodJournal.BL.Pictures;
using FoodJournal.BL.Server;
using FoodJournal.Controls;
using FoodJournal.Extensions;
using FoodJournal.Framework;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FoodJournal.Helpers;
using FoodJournal.Messages;
using FoodJournal.Models;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.PageModels.Goals;
using FoodJournal.PageModels.Settings;
using FoodJournal.Resources;
using Xamarin.Forms;

namespace FoodJournal.PageModels
{
    /// <summary>
    /// One onboarding step of a goal. Each step is its own page, pushed with the goal and the step's
    /// index, and its values go straight into the user settings, so later steps and the summary
    /// read what earlier steps entered. After the last step the goal is saved; on the welcome
    /// screen the main navigation opens, otherwise every step pops back with the goal.
    /// </summary>
    public class OnboardingSettingsPageModel : BasePageModel
    {
        // Weight change per week of each Program value, and activity factor of each
        // ExerciseFrequency value, both indexed by the enum value.
        static readonly float[] KgPerWeek = { 0, 0.25f, 0.5f, 0.75f, 1f };
        /// <summary>
        /// SuggestedEnergy multiplies resting energy by one of these factors. The index order must
        /// match ExerciseFrequency, and the first two entries are equal.
        /// </summary>
        static readonly float[] ActivityFactor = { 1.2f, 1.2f, 1.375f, 1.55f, 1.725f, 1.9f };

        /// <summary>
        /// The goal being set up and this step's position in goal.Pages, both taken from Init.
        /// </summary>
        OnboardingGoalModel goal;
        int index;
        /// <summary>
        /// True when onboarding started with no goal stored, which lets Finish open the main
        /// navigation instead of popping.
        /// </summary>
        bool fromWelcome;
        ValidatingPageModel pageValidation = new ValidatingPageModel();
        HeightModel height;
        ObservableList<NutritionRowModel> dailyTargetList;
        List<NutritionParameterModel> nutritionSource;
        ObservableList<ReminderModel> remindersList;

        #region Page

        public OnboardingPageModel CurrentOnboardingPage => goal.Pages[index];

        public string Title => CurrentOnboardingPage.Title;

        /// <summary>
        /// The last step labels the button Done, since Next then runs Finish instead of pushing
        /// another step.
        /// </summary>
        public string NextLabel => index + 1 < goal.Pages.Count ? AppResources.Next : AppResources.Done;

        public ValidatingPageModel PageValidation
        {
            get { return pageValidation; }
            set
            {
                // Skips the change notification when the same instance is assigned again.
                if (Equals(pageValidation, value))
                    return;

                pageValidation = value;
                RaisePropertyChanged(nameof(PageValidation));
            }
        }

        public ICommand NextCommand => new SafeCommand(ExecuteNextCommand);

        #endregion
        #region About you

        public Gender Gender
        {
            get { return UserSettings.Gender; }
            set
            {
                UserSettings.Gender = value;
                RaisePropertyChanged(nameof(Gender));
            }
        }

        public string HeightUnit => UserSettings.HeightUnit.GetLocalizedText();

        public HeightModel Height
        {
            get { return height; }
            set
            {
                height = value;
                RaisePropertyChanged(nameof(Height));
            }
        }

        public string Age
        {
            // An unset age of 0 shows as an empty field rather than a zero.
            get { return UserSettings.AgeWhenGoalsSet > 0 ? UserSettings.AgeWhenGoalsSet.ToString() : null; }
            set
            {
                // Text that does not parse stores 0, which the getter shows as empty and
                // AgeInvalidMessage flags as missing.
                int.TryParse(value, out var age);
                UserSettings.AgeWhenGoalsSet = age;
                RaisePropertyChanged(nameof(AgeInvalidMessage));
            }
        }

        /// <summary>
        /// Accepts ages from 1 to 119; null hides the message.
        /// </summary>
        public string AgeInvalidMessage => UserSettings.AgeWhenGoalsSet > 0 && UserSettings.AgeWhenGoalsSet < 120 ? null : AppResources.Validation_RequiredEntry;

        public ExerciseFrequency ExerciseFrequency
        {
            get { return UserSettings.ExerciseFrequency; }
            set
            {
                UserSettings.ExerciseFrequency = value;
                RaisePropertyChanged(nameof(ExerciseFrequency));
            }
        }

        /// <summary>
        /// The units page's result arrives in ReverseInit as a Tuple&lt;bool&gt;, which rebuilds
        /// the height and weight fields.
        /// </summary>
        public ICommand OpenChooseUnitsPageCommand => SafePushPageModelCommand<ChooseUnitsModalPageModel>(null, true);

        #endregion
        #region Weight goal

        public BodyWeightModel CurrentWeight { get; } = new BodyWeightModel();
        public BodyWeightModel TargetWeight { get; } = new BodyWeightModel();

        public string WeightUnit => UserSettings.WeightUnit.GetLocalizedText();

        public bool IsWeightGoal => goal.Item == OnboardingGoal.LoseMaintainOrGainWeight;

        /// <summary>
        /// Target minus current weight: negative to lose, positive to gain. Its sign decides
        /// whether SuggestedEnergy subtracts or adds the weekly change.
        /// </summary>
        float WeightChange => UserSettings.TargetWeight - UserSettings.LastWeight;

        /// <summary>
        /// The program section appears only once both weights are positive; an invalid entry stores
        /// 0 and hides it.
        /// </summary>
        public bool IsProgramVisible => IsWeightGoal && UserSettings.LastWeight > 0 && UserSettings.TargetWeight > 0;

        /// <summary>
        /// Weights within 0.1 of each other count as maintaining, so no program choice or target
        /// date is offered.
        /// </summary>
        public bool IsProgramMaintainWeight => IsProgramVisible && Math.Abs(WeightChange) < 0.1f;

        public bool IsProgramOptionsVisible => IsProgramVisible && !IsProgramMaintainWeight;

        public Program Program
        {
            get { return UserSettings.Program; }
            set
            {
                UserSettings.Program = value;
                // Changing the program shifts the target date, so every dependent weight-goal
                // property is raised together.
                RaiseWeightGoal();
            }
        }

        public bool IsTargetDateCalculated => IsProgramOptionsVisible && Program != Program.None;

        /// <summary>
        /// Days to reach the target at the chosen weekly rate, rounded up: a change of 5 at 0.5 per
        /// week gives ceil(5 / 0.5 * 7) = 70. The rate is read only when a program other than None
        /// is chosen; otherwise this is 0.
        /// </summary>
        int DaysToGoal => IsTargetDateCalculated ? (int)Math.Ceiling(Math.Abs(WeightChange) / KgPerWeek[(int)Program] * 7) : 0;

        /// <summary>
        /// With no calculated date DaysToGoal is 0 and this shows today, in the current culture's
        /// long date pattern.
        /// </summary>
        public string ResultDate => DateTime.Today.AddDays(DaysToGoal).ToString("D");

        public string DayCount => string.Format(AppResources.Goal_DayCount, DaysToGoal);

        /// <summary>
        /// Finish saves this as the goal text: the typed description for the Other goal, otherwise
        /// the goal's caption.
        /// </summary>
        public string PersonalGoalText => goal.Item == OnboardingGoal.Other ? UserSettings.GoalDescription : goal.Caption;

        #endregion
        #region Other goal

        public string OtherGoalText
        {
            get { return UserSettings.GoalDescription; }
            set
            {
                UserSettings.GoalDescription = value;
                RaisePropertyChanged(nameof(OtherGoalText));
            }
        }

        #endregion
        #region Nutrition

        public ObservableList<NutritionRowModel> DailyTargetList
        {
            get { return dailyTargetList; }
            set
            {
                dailyTargetList = value;
                // IsNutritionlistEmpty derives from the list, so it is raised along with it.
                RaisePropertyChanged(nameof(IsNutritionlistEmpty));
                RaisePropertyChanged(nameof(DailyTargetList));
            }
        }

        public bool IsNutritionlistEmpty => DailyTargetList == null || DailyTargetList.Count == 0;

        public ICommand AddTargetCommand => SafePushPageModelCommand<SelectNutritionsPageModel>(null, true);

        public ICommand RemoveDailyTargetCommand => new SafeCommand<NutritionRowModel>(model =>
        {
            // Removes the target from the settings, then rebuilds the target rows and the total
            // picker from them.
            GoalsPageModel.RemoveDailyTarget(UserSettings, model.Property);
            LoadNutrition();
        });

        /// <summary>
        /// Turning the total on picks the first tracked nutrient.
        /// </summary>
        public bool IsShowTotalToggled
        {
            get { return UserSettings.SelectedNutritionPoint != NutritionPoint.None; }
            set
            {
                // When no nutrient is tracked the point stays None, so the toggle reads off again
                // once the change is raised.
                UserSettings.SelectedNutritionPoint = value ? UserSettings.SelectedProperties.FirstOrDefault() ?? NutritionPoint.None : NutritionPoint.None;
                RaisePropertyChanged(nameof(SelectedNutrition));
                RaisePropertyChanged(nameof(IsShowTotalToggled));
            }
        }

        public List<NutritionParameterModel> NutritionSource
        {
            get { return nutritionSource; }
            set
            {
                nutritionSource = value;
                // SelectedNutrition is looked up in this list, so it must refresh when the list is
                // replaced.
                RaisePropertyChanged(nameof(SelectedNutrition));
                RaisePropertyChanged(nameof(NutritionSource));
            }
        }

        public NutritionParameterModel SelectedNutrition
        {
            // Null when the stored point is None or is not among the tracked nutrients.
            get { return NutritionSource?.FirstOrDefault(e => e.Item == UserSettings.SelectedNutritionPoint); }
            set
            {
                // A null pick leaves the setting unchanged; the notification still runs, so the
                // picker shows the stored choice again.
                if (value != null)
                    UserSettings.SelectedNutritionPoint = value.Item;
                RaisePropertyChanged(nameof(SelectedNutrition));
            }
        }

        public bool IsMealTimeToggled
        {
            get { return UserSettings.ShowMealTime; }
            set
            {
                UserSettings.ShowMealTime = value;
                RaisePropertyChanged(nameof(IsMealTimeToggled));
            }
        }

        #endregion
        #region Reminders

        public ObservableList<ReminderModel> RemindersList
        {
            get { return remindersList; }
            set
            {
                remindersList = value;
                RaisePropertyChanged(nameof(RemindersList));
            }
        }

        /// <summary>
        /// A new reminder starts on the current hour, so at 14:37 it proposes 14:00.
        /// </summary>
        public ICommand AddNewReminderCommand => new SafeCommand(() => ExecuteEditReminderCommand(new ReminderModel(new ReminderData { Time = new TimeSpan(DateTime.Now.Hour, 0, 0) })));

        public ICommand EditReminderCommand => new SafeCommand<ReminderModel>(ExecuteEditReminderCommand);

        public ICommand RemoveReminderCommand => new SafeCommand<ReminderModel>(model =>
        {
            // Removes the reminder from the settings, then rebuilds the shown list from them.
            UserSettings.Reminders.Remove(model.Reminder);
            LoadReminders();
        });

        #endregion
        #region Profile and summary

        public ImageSource ProfilePicture => PictureService.GetProfileImage();

        public bool HasProfilePicture => PictureService.HasProfilePicture;

        public bool ShowProfilePicture => PictureService.ShowProfilePicture;

        public string TakePhotoLabel => HasProfilePicture ? AppResources.Settings_ChangePicture : AppResources.Settings_TakePicture;

        public ICommand TakePhotoCommand => new SafeCommand(() =>
        {
            Session.RecordEvent("Onboarding.TakePhoto");
            // A later ProfilePictureChanged message refreshes the picture properties on this page.
            PictureService.TakeProfilePicture(RequestPermissionsFromSetting);
        });

        public string EnergyUnit => UserSettings.EnergyUnit.GetLocalizedText();

        /// <summary>
        /// Mifflin-St Jeor resting energy times the activity level, less or plus 7700 kcal for each
        /// kilogram of the weekly change, in the user's energy unit.
        /// </summary>
        float? SuggestedEnergy
        {
            get
            {
                var s = UserSettings;
                // Null when no program date is calculated or height or age is missing; Finish then
                // leaves the energy goal unchanged.
                if (!IsTargetDateCalculated || s.Height <= 0 || s.AgeWhenGoalsSet <= 0)
                    return null;
                // For a male weighing 80, 180 tall and 31 years old: 800 + 1125 − 155 + 5 = 1775.
                // Times 1.375 that gives 2440.6. Losing at 0.5 per week subtracts 0.5 × 7700 / 7 =
                // 550, leaving 1890.6. Gaining adds the 550 instead.
                var kcal = (10 * s.LastWeight + 6.25f * s.Height - 5 * s.AgeWhenGoalsSet + (s.Gender == Gender.Male ? 5 : -161)) * ActivityFactor[(int)s.ExerciseFrequency]
                    + Math.Sign(WeightChange) * KgPerWeek[(int)s.Program] * 7700 / 7;
                // Kilojoules are converted from kcal before rounding, so 1890.6 kcal becomes 7910
                // kJ and otherwise rounds to 1891.
                return (float)Math.Round(s.EnergyUnit == Framework.Enums.EnergyUnit.Kj ? kcal * 4.184f : kcal);
            }
        }

        public string SuggestedEnergyTarget => SuggestedEnergy.ToUIString();

        /// <summary>
        /// Shows a stored goal date only for weight goals without a calculated one. MinValue, which
        /// Finish writes when no date was calculated, hides it.
        /// </summary>
        public bool IsGoalDatePickerVisible => IsWeightGoal && !IsTargetDateCalculated && UserSettings.GoalDate != DateTime.MinValue;

        public DateTime GoalDate => UserSettings.GoalDate;

        public bool IsNutritionGoal => goal.Item == OnboardingGoal.TrackSpecificNutritionGoals;

        /// <summary>
        /// Lists every daily goal other than None as its localized name and value, joined with
        /// commas.
        /// </summary>
        public string NutritionGoal => string.Join(", ", UserSettings.DailyGoals.Where(g => g.NutritionPoint != NutritionPoint.None).Select(g => $"{g.NutritionPoint.GetLocalizedText()} {g.Goal.ToUIString()}"));

        #endregion
        #region Sign in

        public ValidateEmailModel EmailModel { get; } = new ValidateEmailModel();

        /// <summary>
        /// ExecuteNextCommand hands this to SignInService together with the e-mail on steps with an
        /// async hook.
        /// </summary>
        public string PinCode { get; set; }

        #endregion
        #region Initialization

        public override void Init(object initData)
        {
            (goal, index) = (Tuple<OnboardingGoalModel, int>)initData;
            // Each step records this before Finish stores the goal, so every step of a first
            // onboarding sees the welcome state.
            fromWelcome = UserSettings.OnboardingGoal == OnboardingGoal.None;

            Height = new HeightModel(UserSettings);
            // Runs before the handlers below are attached, so loading stored weights writes
            // nothing back to the settings.
            SetWeights();
            CurrentWeight.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(BodyWeightModel.InnerValue))
                    return;
                // An invalid entry stores 0, which hides the program section. The weight date
                // becomes today on each change.
                UserSettings.LastWeight = CurrentWeight.IsValid ? CurrentWeight.InnerValue : 0;
                UserSettings.LastWeightDate = DateTime.Today;
                RaiseWeightGoal();
            };
            TargetWeight.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(BodyWeightModel.InnerValue))
                    return;
                UserSettings.TargetWeight = TargetWeight.IsValid ? TargetWeight.InnerValue : 0;
                RaiseWeightGoal();
            };
            // Prefers an e-mail already given to the sign-in service, then the logged-in one.
            EmailModel.Email = SignInService.Email ?? AppStats.LoggedInEmail;
            LoadNutrition();
            LoadReminders();
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            // Messages from PictureService under this key refresh the four picture properties;
            // Unsubscribe removes the subscription again.
            MessagingCenter.Subscribe<PictureService>(this, "ProfilePictureChanged", ProfilePictureChanged);
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            MessagingCenter.Unsubscribe<PictureService>(this, "ProfilePictureChanged");
        }

        /// <summary>
        /// Handles the units page, an added nutrient, and the goal handed back by the next step,
        /// which closes this step too.
        /// </summary>
        public override void ReverseInit(object returnedData)
        {
            // The units changed, so the height and weight fields and the unit labels are rebuilt
            // in the new units.
            if (returnedData is Tuple<bool>)
            {
                Height = new HeightModel(UserSettings);
                SetWeights();
                RaisePropertyChanged(nameof(HeightUnit));
                RaisePropertyChanged(nameof(WeightUnit));
            }
            if (returnedData is Tuple<NutritionPoint> added)
            {
                // Stores the picked nutrient as tracked, then reloads so it appears in the target
                // rows and the total picker.
                UserSettings.AddSelectedProperty(added.Item1);
                LoadNutrition();
            }
            // The next step handed back the goal, so this step pops too. The goal passes down the
            // stack to the page that opened onboarding.
            if (returnedData is OnboardingGoalModel)
                SafePopPageModel(returnedData, false);
        }

        #endregion
        #region Methods

        void ProfilePictureChanged(PictureService pictureService)
        {
            RaisePropertyChanged(nameof(ProfilePicture));
            RaisePropertyChanged(nameof(HasProfilePicture));
            RaisePropertyChanged(nameof(ShowProfilePicture));
            RaisePropertyChanged(nameof(TakePhotoLabel));
        }

        void SetWeights()
        {
            // Both weight fields take the current unit before any value is set.
            CurrentWeight.Unit = TargetWeight.Unit = UserSettings.WeightUnit;
            // A stored 0 means unset, so the field keeps its own value.
            if (UserSettings.LastWeight > 0)
                CurrentWeight.InnerValue = UserSettings.LastWeight;
            if (UserSettings.TargetWeight > 0)
                TargetWeight.InnerValue = UserSettings.TargetWeight;
        }

        void RaiseWeightGoal()
        {
            // Every property derived from the weights or the program, raised together after any of
            // them changes.
            foreach (var name in new[] { nameof(Program), nameof(IsProgramVisible), nameof(IsProgramMaintainWeight), nameof(IsProgramOptionsVisible), nameof(IsTargetDateCalculated), nameof(ResultDate), nameof(DayCount) })
                RaisePropertyChanged(name);
        }

        void LoadNutrition()
        {
            DailyTargetList = GoalsPageModel.MakeDailyTargetList(UserSettings);
            // Tracked nutrients offered in the total picker; the total toggle is refreshed along
            // with them.
            NutritionSource = UserSettings.SelectedProperties.Select(p => new NutritionParameterModel(p, false)).ToList();
            RaisePropertyChanged(nameof(IsShowTotalToggled));
        }

        void LoadReminders()
        {
            // Only checked reminders are shown, sorted by time; unchecked ones stay in the
            // settings untouched.
            RemindersList = new ObservableList<ReminderModel>(UserSettings.Reminders.Where(r => r.Checked).OrderBy(r => r.Time).Select(r => new ReminderModel(r)));
        }

        /// <summary>
        /// A new reminder is only added once its popup is saved.
        /// </summary>
        void ExecuteEditReminderCommand(ReminderModel model)
        {
            // The popup works on the time alone; the reminder itself changes only in the save
            // callback below.
            var pagemodel = new ReminderPageModel(model.Reminder.Time);
            pagemodel.DialogClosing += (dialog, success) =>
            {
                if (!success)
                    return;
                model.Reminder.Time = pagemodel.ReminderTime;
                // Contains keeps an edited reminder from being added twice, while a new one is
                // added here for the first time.
                if (!UserSettings.Reminders.Contains(model.Reminder))
                    UserSettings.Reminders.Add(model.Reminder);
                LoadReminders();
            };
            CoreMethods.ShowPopup<ReminderPopup>(this, pagemodel);
        }

        /// <summary>
        /// The sign-in steps hand the typed e-mail and PIN to the sign-in service, and only go on
        /// when their own work succeeds.
        /// </summary>
        void ExecuteNextCommand()
        {
            var step = CurrentOnboardingPage;
            Session.RecordEvent("Onboarding.Next", step.ControlType.Name);
            // Saving first stores what the step entered before its hooks run.
            Storage.SaveUserSettings();
            step.BeforeNextScreen?.Invoke();
            if (step.BeforeNextScreenAsync != null)
            {
                SignInService.Email = EmailModel.Email;
                SignInService.PinCode = PinCode;
                // GoToNextScreen is handed over as the continuation, so moving on waits for the
                // hook.
                step.BeforeNextScreenAsync(this, GoToNextScreen, null);
            }
            else
                GoToNextScreen();
        }

        void GoToNextScreen()
        {
            if (index + 1 < goal.Pages.Count)
                SafePushPageModel<OnboardingSettingsPageModel>(new Tuple<OnboardingGoalModel, int>(goal, index + 1));
            else
                Finish();
        }

        /// <summary>
        /// Signing in keeps whatever goal the account brings. Without a goal yet the user is still on
        /// the welcome screen.
        /// </summary>
        void Finish()
        {
            var settings = UserSettings;
            if (goal.Item != OnboardingGoal.SignIn)
            {
                settings.OnboardingGoal = goal.Item;
                settings.OnboardingGoalText = PersonalGoalText;
                // MinValue stands for no date and later hides the goal date picker.
                settings.GoalDate = IsTargetDateCalculated ? DateTime.Today.AddDays(DaysToGoal) : DateTime.MinValue;
                if (SuggestedEnergy.HasValue)
                    settings.SetDailyGoal(settings.EnergyUnit == Framework.Enums.EnergyUnit.Kj ? NutritionPoint.KiloJoule : NutritionPoint.Calories, SuggestedEnergy);
                if (IsProgramVisible)
                {
                    // Today's weight measurement is updated if it exists and created otherwise, so
                    // finishing twice on one day leaves one entry.
                    var measurement = Storage.FindWeightMeasurement(DateTime.Today) ?? new WeightMeasurement(DateTime.Today, 0);
                    measurement.Weight = settings.LastWeight;
                    Storage.UpsertWeightMeasurement(measurement);
                }
            }
            Storage.SaveUserSettings();
            // Notifies the rest of the app that the settings file changed.
            DataMessage.Send(DataMessage.Message.DataFileChanged, DataMessage.DataFile.Settings, false);

            // OnboardingGoal is read again after saving, so a sign-in that brought no goal pops
            // instead of opening the main navigation.
            if (fromWelcome && settings.OnboardingGoal != OnboardingGoal.None)
                (Application.Current as App)?.SetStartPage();
            else
                SafePopPageModel(goal, false);
        }

        #endregion

        /// <summary>
        /// Height kept in centimetres; in feet and inches it is typed as two whole numbers.
        /// </summary>
        public class HeightModel : BaseModel
        {
            readonly UserSettings settings;
            string feet, inches;

            public HeightModel(UserSettings settings)
            {
                this.settings = settings;
                // Feet and inches are derived from stored centimetres: 180 cm is 70.87 in, rounded
                // to 71, shown as 5 ft 11 in. A height of 0 leaves both fields empty.
                var totalInches = (int)Math.Round(settings.Height / 2.54f);
                if (totalInches > 0)
                {
                    feet = (totalInches / 12).ToString();
                    inches = (totalInches % 12).ToString();
                }
            }

            public bool IsInchesVisible => settings.HeightUnit == FoodJournal.Framework.Enums.HeightUnit.FeetAndInches;

            public float? Centimeter
            {
                get { return settings.Height > 0 ? settings.Height : (float?)null; }
                set
                {
                    // Clearing the field stores 0, which InvalidMessage reports as missing.
                    settings.Height = value ?? 0;
                    OnPropertyChanged(nameof(InvalidMessage));
                }
            }

            public string Feet
            {
                get { return feet; }
                set { feet = value; SetFeetAndInches(); }
            }

            public string Inches
            {
                get { return inches; }
                set { inches = value; SetFeetAndInches(); }
            }

            /// <summary>
            /// Accepts 50 to 250 cm inclusive.
            /// </summary>
            public string InvalidMessage => settings.Height >= 50 && settings.Height <= 250 ? null : AppResources.Validation_RequiredEntry;

            void SetFeetAndInches()
            {
                // Parts that do not parse count as 0, so 5 ft and 11 in store 71 × 2.54 = 180.34
                // cm.
                int.TryParse(feet, out var f);
                int.TryParse(inches, out var i);
                settings.Height = (f * 12 + i) * 2.54f;
                OnPropertyChanged(nameof(InvalidMessage));
            }
        }
    }
}
