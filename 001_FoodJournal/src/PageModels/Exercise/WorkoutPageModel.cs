/*
 * Edits a single workout passed in through a TransportEntryModel. Workout keeps distance in km,
 * speed in kph and energy in kcal. The public properties multiply these by factors that SetUnits
 * takes from user settings, and SetUnits also reads the latest weight for the calorie formula.
 * Setters write into Workout and then recompute the linked values (distance, MET, calories). For
 * an existing entry they schedule a delayed upsert through StartSave. A new entry is written only
 * when Done runs. Period messages tell list pages when days need a refresh or a recalculation.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FoodJournal.Helpers;
using FoodJournal.Messages;
using FoodJournal.Models;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.Resources;
using FoodJournal.Services;
using Xamarin.Forms;

namespace FoodJournal.PageModels.Exercise
{
    public class WorkoutPageModel : BasePageModel
    {
        // fields and properties ----------------------------------
        private Workout _workout;
        private bool _isNewEntryMode;
        private bool _showDetails;
        private bool _showNote;
        /// <summary>
        /// Latest stored weight. While it is null, calories are never recomputed and EnergyPerHour
        /// stays null.
        /// </summary>
        private float? KG;
        /// <summary>
        /// Factor from km to the displayed distance unit: 1 for metric users, miles per km
        /// otherwise.
        /// </summary>
        private float KMToDistanceConversion;
        private string _distanceUnit;
        private string _speedUnit;
        private string _energyUnit;
        private string _energyPerHourUnit;
        /// <summary>
        /// Factor from kcal to the displayed energy unit: 1 for kcal, 4.184 for kJ.
        /// </summary>
        private float CaloriesToEnergyConversion;
        private bool _showWeightError;
        /// <summary>
        /// Last rounded value accepted from the scale control, so a repeated report of the same
        /// value does nothing.
        /// </summary>
        private float _visibleScale;
        /// <summary>
        /// Offset in 5-minute steps that is subtracted from the minutes, which shifts the scale's
        /// range for long workouts.
        /// </summary>
        private float _scaleDelta;

        public Workout Workout
        {
            get { return _workout; }
            set
            {
                if (Equals(_workout, value))
                    return;

                _workout = value;

                // nameof(Workout.Date) gives "Date", so this notifies the page's own Date
                // property.
                RaisePropertyChanged(nameof(Workout.Date));
                RaisePropertyChanged(nameof(Thumbnail));
                RaisePropertyChanged(nameof(Text));
                RaisePropertyChanged(nameof(Minutes));
                RaisePropertyChanged(nameof(MET));
                RaisePropertyChanged(nameof(ShowDistance));
                RaisePropertyChanged(nameof(Distance));
                RaisePropertyChanged(nameof(Speed));
                RaisePropertyChanged(nameof(EnergyPerHour));
                RaisePropertyChanged(nameof(EnergyPerHourText));
                RaisePropertyChanged(nameof(Energy));
                RaisePropertyChanged(nameof(CalibrateScaleCommand));
                RaisePropertyChanged(nameof(Scale));
                RaisePropertyChanged(nameof(Note));
                RaisePropertyChanged(nameof(DoneCommand));
                RaisePropertyChanged(nameof(Workout));
            }
        }

        public bool IsNewEntryMode
        {
            get { return _isNewEntryMode; }
            set
            {
                if (_isNewEntryMode == value)
                    return;

                _isNewEntryMode = value;

                RaisePropertyChanged(nameof(ShowAddItemMoreOptions));
                RaisePropertyChanged(nameof(ShowDoneCommand));
                RaisePropertyChanged(nameof(DoneCommand));
                RaisePropertyChanged(nameof(CanDelete));
                RaisePropertyChanged(nameof(IsNewEntryMode));
            }
        }

        public bool ShowDetails
        {
            get { return _showDetails; }
            set
            {
                if (_showDetails == value)
                    return;

                _showDetails = value;
                RaisePropertyChanged(nameof(ShowAddItemMoreOptions));
                RaisePropertyChanged(nameof(ShowDistance));
                RaisePropertyChanged(nameof(ShowDetails));
            }
        }

        public bool ShowNote
        {
            get { return _showNote; }
            set
            {
                if (_showNote == value)
                    return;

                _showNote = value;
                RaisePropertyChanged(nameof(ShowNote));
            }
        }

        public bool ShowAddItemMoreOptions
        {
            get { return IsNewEntryMode && !ShowDetails; }
        }

        public ICommand ShowDetailsCommand
        {
            get
            {
				return new SafeCommand(
					() =>
                    {
						Session.RecordEvent("Workout.ShowDetails");
                        ShowDetails = true;
    					ShowNote = true;
                    });
            }
        }

        /// <summary>
        /// Date change. The StartSave(false) call below only schedules the upsert and sends no
        /// recalc request, because the moved messages already name both affected days.
        /// </summary>
        public DateTime Date
        {
            get { return Workout.Date; }
            set
            {
                if (value != Workout.Date)
                {
                    var oldDate = Workout.Date;

                    Workout.Date = value;
                    if (!IsNewEntryMode)
                    {
                        PeriodMessage.SendContentsChanged(oldDate, Period.Exercise, "Workout_Moved"); // use oldDate to recalc because Moved moves it out
                        PeriodMessage.SendContentsChanged(Workout.Date, Period.Exercise, "Workout_Moved");
                    }
                    StartSave(false);
                }

                RaisePropertyChanged(nameof(Workout.Date));
            }
        }

        public ImageSource Thumbnail
        {
            // The icon enum's name in lower case is used as the image key.
            get { return ImageFileExtension.GetOne(Workout.Icon.ToString().ToLower()); }
        }

        public string Text
        {
            get { return Workout.Text; }
            set
            {
                if (string.Equals(Text, value, StringComparison.Ordinal))
                    return;

                Workout.Text = value;

                StartSave(true);
                RaisePropertyChanged(nameof(Workout.Text));
            }
        }

        public bool ShowWeightError
        {
            get { return _showWeightError; }
            set
            {
                if (_showWeightError == value)
                    return;

                _showWeightError = value;
                RaisePropertyChanged(nameof(ShowWeightError));
            }
        }

        /// <summary>
        /// Updates minutes and its dependents without saving or raising Minutes; callers raise the
        /// notifications themselves.
        /// </summary>
        private void SetMinutes(float value)
        {
            Workout.Minutes = value;
            CalculateDistance();
            CalculateCalories();
        }

        public float Minutes
        {
            get { return Workout.Minutes; }
            set
            {
                // ExecuteCalibrateScaleCommand ends with StartSave(true), so minute edits are
                // saved through it.
                if (Minutes == value)
                    return;
                SetMinutes(value);
                ExecuteCalibrateScaleCommand();
                RaisePropertyChanged(nameof(Scale));
                RaisePropertyChanged(nameof(Workout.Minutes));
            }
        }

        private void CalculateCalories()
        {
            if (KG.HasValue)
            {
                // Calories come from MET times weight times hours: MET 8, 70 kg and 30 minutes
                // give 8*70*30/60 = 280 kcal. A null MET yields null calories.
                Workout.Calories = Workout.MET * KG * Workout.Minutes / 60;
                RaisePropertyChanged(nameof(Energy));
            }
        }
        private void CalculateDistance()
        {
            if (Workout.Kph.HasValue)
            {
                // 10 kph for 30 minutes gives 10*30/60 = 5 km. A null speed leaves the stored
                // distance as it is.
                Workout.Distance = Workout.Kph * Workout.Minutes / 60;
                RaisePropertyChanged(nameof(Distance));
            }
        }
        private void CalculateMETFromCalories()
        {
            // Inverse of CalculateCalories: 280 kcal, 70 kg and 30 minutes give back MET 8.
            Workout.MET = Workout.Calories / KG / Workout.Minutes * 60;
            RaisePropertyChanged(nameof(MET));
            RaisePropertyChanged(nameof(EnergyPerHourText));
        }
        private void CalculateMETFromFormula()
        {
            // The standard formula takes speed in miles per hour, hence the conversion from kph. A
            // formula-derived MET clears the override flag. Calories are recomputed even when no
            // formula applies.
            var formula = Exercises.GetStandardMETFormula(Workout.Icon);
            if (formula != null && Workout.Kph != null)
            {
                Workout.MET = formula(Workout.Kph.Value * Conversion.MilePerKilometer);
                Workout.METOverriden = false;
                RaisePropertyChanged(nameof(MET));
                RaisePropertyChanged(nameof(EnergyPerHourText));
            }
            CalculateCalories();
        }

        public float? MET
        {
            get { return Workout.MET; }
            set
            {
                if (Equals(MET, value))
                    return;
                Workout.MET = value;
                // A MET typed by the user marks the value as overridden.
                Workout.METOverriden = true;
                CalculateCalories();
                RaisePropertyChanged(nameof(EnergyPerHourText));

                StartSave(true);
                RaisePropertyChanged(nameof(Workout.MET));
            }
        }

        public bool ShowDistance
        {
            // The getter also needs ShowDetails, but the setter writes only the workout's own
            // flag.
            get { return ShowDetails && Workout.ShowDistance; }
            set
            {
                if (ShowDistance == value)
                    return;
                Workout.ShowDistance = value;
                RaisePropertyChanged(nameof(ShowDistance));
            }
        }
        public string DistanceUnit
        {
            get { return _distanceUnit; }
            set
            {
                if (string.Equals(_distanceUnit, value, StringComparison.Ordinal))
                    return;

                _distanceUnit = value;

                RaisePropertyChanged(nameof(DistanceUnit));
            }
        }
        public float? Distance
        {
            // Display value: stored km times the unit factor. A null distance stays null.
            get { return Workout.Distance * KMToDistanceConversion; }
            set
            {
                if (Equals(Distance, value))
                    return;
                // Stores km, then derives speed from the display value per hour: 5 km in 30
                // minutes gives Speed 10. The Speed setter writes Kph, recomputes MET and starts a
                // save before the formula runs again here.
                Workout.Distance = value / KMToDistanceConversion;
                Speed = value * 60 / Workout.Minutes;
                CalculateMETFromFormula();
                StartSave(true);
                RaisePropertyChanged(nameof(Workout.Distance));
            }
        }


        public string SpeedUnit
        {
            get { return _speedUnit; }
            set
            {
                if (string.Equals(_speedUnit, value, StringComparison.Ordinal))
                    return;

                _speedUnit = value;

                RaisePropertyChanged(nameof(SpeedUnit));
            }
        }
        public float? Speed
        {
            get { return Workout.Kph * KMToDistanceConversion; }
            set
            {
                if (Equals(Speed, value))
                    return;

                // Stores kph. The MET formula then updates MET and calories from the new speed.
                Workout.Kph = value / KMToDistanceConversion;
                CalculateMETFromFormula();

                StartSave(true);
                RaisePropertyChanged(nameof(Speed));
            }
        }

        public string EnergyUnit
        {
            get { return _energyUnit; }
            set
            {
                if (string.Equals(_energyUnit, value, StringComparison.Ordinal))
                    return;

                _energyUnit = value;

                RaisePropertyChanged(nameof(EnergyUnit));
            }
        }
        public string EnergyPerHourUnit
        {
            get { return _energyPerHourUnit; }
            set
            {
                if (string.Equals(_energyPerHourUnit, value, StringComparison.Ordinal))
                    return;

                _energyPerHourUnit = value;

                RaisePropertyChanged(nameof(EnergyPerHourText));
                RaisePropertyChanged(nameof(EnergyPerHourUnit));
            }
        }
        public float? EnergyPerHour
        {
            // MET times kg is kcal per hour, scaled to the display unit: MET 8 at 70 kg gives 560
            // kcal/h. The value is null when MET or weight is missing, and the text below is then
            // empty.
            get { return Workout.MET * KG * CaloriesToEnergyConversion; }
        }
        public string EnergyPerHourText
        {
            get
            {
                return EnergyPerHour != null
                    ? $"{EnergyPerHour.ToUIString()} {EnergyPerHourUnit}"
                   : "";
            }
        }

        public float? Energy
        {
            get { return Workout.Calories * CaloriesToEnergyConversion; }
            set
            {
                if (Equals(Energy, value))
                    return;
                // Stores kcal and back-calculates MET from it, so the entered energy stays fixed
                // while the MET follows it.
                Workout.Calories = value / CaloriesToEnergyConversion;
                CalculateMETFromCalories();
                StartSave(true);
                RaisePropertyChanged(nameof(Energy));
            }
        }

		public ICommand CalibrateScaleCommand
        {
            get
            {
                return new SafeCommand(ExecuteCalibrateScaleCommand);
            }
        }

        private void ExecuteCalibrateScaleCommand()
        {
			Session.RecordEvent("Workout.CalibrateScale");

            // Scale offset is the number of 5-minute steps beyond 6: 60 minutes gives 12-6 = 6 and
            // 30 minutes gives 0. It only moves when the new offset differs by 3 or more. With
            // offset 6, 70 minutes gives 8 and keeps the range, while 75 minutes gives 9 and
            // shifts it. Init and every appearance also reach this through SetUnits.
            float newScaleDelta = (float)Math.Max(0, Math.Round(Workout.Minutes / 5) - 6);
            if (newScaleDelta >= this._scaleDelta + 3)
            {
               _scaleDelta = newScaleDelta;
               RaisePropertyChanged(nameof(Scale));
            }
            if (newScaleDelta <= this._scaleDelta - 3)
            {
                _scaleDelta = newScaleDelta;
                RaisePropertyChanged(nameof(Scale));
            }
            StartSave(true);
        }

        public float Scale
        {
            // Minutes in 5-minute steps minus the offset: 60 minutes with offset 6 reads 6.
            get { return Workout.Minutes/5  - _scaleDelta; }
            set
            {
                if (_visibleScale == value)
                    return;

                // Snaps to whole steps. 7.4 becomes 7, which with offset 6 sets 65 minutes. This
                // path neither recalibrates nor starts a save.
                value = (float)Math.Round(value);

                if (_visibleScale != value)
                {
                    _visibleScale = value;

                    RaisePropertyChanged(nameof(Scale));

                    SetMinutes(((float)Math.Round(value) + _scaleDelta)*5);

                    RaisePropertyChanged(nameof(Workout.Minutes));
                }
            }
        }

        public string Note
        {
            get { return Workout.Note; }
            set
            {
                if (string.Equals(Note, value, StringComparison.Ordinal))
                    return;

                Workout.Note = value;

                StartSave(true);

                RaisePropertyChanged(nameof(Workout.Note));
            }
        }

        public bool ShowDoneCommand
        {
            get { return IsNewEntryMode; }
        }

        public ICommand DoneCommand
        {
            get
            {
				return new SafeCommand(
					() =>
					{
						Session.RecordEvent("Workout.Done");
						ExecuteDoneCommand();
					});
            }
        }

        public bool CanDelete
        {
            get { return !IsNewEntryMode; }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return new SafeCommand(ExecuteDeleteCommand);
            }
        }


        // ctor ----------------------------------------------------
        public override void Init(object initData)
        {
            Session.RecordTrace("Workout.Init");
			var transportEntryModel = (TransportEntryModel)initData;
            Workout = transportEntryModel.Workout;
            IsNewEntryMode = transportEntryModel.IsNewEntry;
            // Units and weight must be set before the derived values below, because the calorie
            // formulas need KG.
            SetUnits();
            // A new entry gets distance, MET and calories filled in from its initial minutes and
            // speed.
            if (IsNewEntryMode)
            {
                CalculateDistance();
                CalculateMETFromFormula();
                CalculateCalories();
            }

            ShowNote = !string.IsNullOrEmpty(Workout.Note);
            ShowDetails = false;
            // Seeds the scale with the starting value so the control's first report does not
            // rewrite the minutes.
            _visibleScale = Scale;
        }

		protected override void ViewIsAppearing(object sender, EventArgs e)
		{
			base.ViewIsAppearing(sender, e);
			SetUnits();
		}

		private void SetUnits()
		{
			// Runs on Init and on every appearance, so changes to unit settings or weight take
			// effect when the page is shown again.
			var userSettings = UserSettings;
			//setting
			KMToDistanceConversion = userSettings.HeightUnit == HeightUnit.Centimeter ? 1f : Conversion.MilePerKilometer;
			DistanceUnit = userSettings.HeightUnit == HeightUnit.Centimeter ? AppResources.HeightUnit_Kilometer : AppResources.HeightUnit_Mile;
			SpeedUnit = string.Format(AppResources.PerHour, DistanceUnit);
			EnergyUnit = userSettings.EnergyUnit == FoodJournal.Framework.Enums.EnergyUnit.Kcal ? AppResources.NutritionPoint_Calories : AppResources.EnergyUnit_Kj;
			EnergyPerHourUnit = string.Format(AppResources.PerHour, EnergyUnit);
			CaloriesToEnergyConversion = userSettings.EnergyUnit == FoodJournal.Framework.Enums.EnergyUnit.Kcal ? 1f : 4.184f;
			//data
			var weight = Storage.AllWeightMeasurements().LastOrDefault();
			ShowWeightError = weight == null;
			KG = weight?.Weight;
            ExecuteCalibrateScaleCommand();
        }

        public void OnBackButtonPressed()
        {
            // Back saves an existing entry; a new entry is left unsaved.
            if (!IsNewEntryMode)
            {
				Session.RecordEvent("Workout.OnBackButtonPressed");
                ExecuteDoneCommand(); //turning back - save
            }
        }

        // events ---------------------------------------------------
        private void ExecuteCancelCommand()
        {
            SafePopPageModel(false);
        }

        private void ExecuteDoneCommand()
        {
            // Upserts at once, without StartSave's delay. Only a new entry announces itself to the
            // lists. The page is popped with the workout as its result.
            Storage.UpsertWorkout(Workout);
            if (IsNewEntryMode)
                PeriodMessage.SendContentsChanged(Workout.Date, Period.Exercise, "Workout_AddNew");
            SafePopPageModel(Workout);
        }

        private async void ExecuteDeleteCommand()
        {
			Session.RecordEvent("Workout.Delete");
            var delete = await DisplayAlert(AppResources.Alert_AreYouSure, AppResources.Alert_ItemWillBeRemoved, AppResources.Ok, AppResources.Cancel);
            if (!delete)
                return;
            
            // Runs only after confirmation. The deletion message is sent after the pop, and the
            // workout list answers it by popping to root.
            Storage.DeleteWorkout(Workout);

            SafePopPageModel();
            PeriodMessage.SendContentsChanged(Workout.Date, Period.Exercise, "Workout_Deleted");
        }


        /// <summary>
        /// Set while a delayed save is waiting, so that edits in that window share one upsert.
        /// </summary>
        private bool saving;

        private async void StartSave(bool RequestRecalc = true)
        {
            // A new entry never saves itself; Done writes it.
            if (_isNewEntryMode)
                return;

            // A recalc request goes out on every call, even while a save is already waiting.
            if (RequestRecalc)
                PeriodMessage.SendRecalcRequested(Workout.Date, Period.Exercise);

            if (saving)
                return;

            saving = true;
            try
            {
                // Waits 2 seconds and then upserts the Workout as it is at that point, so every
                // edit made during the wait is included in this one write.
                await Task.Delay(2000);

				Session.RecordTrace("Workout.StartSave");

                Storage.UpsertWorkout(Workout);
			}
			finally
            {
                saving = false;
            }
        }

    }
}
