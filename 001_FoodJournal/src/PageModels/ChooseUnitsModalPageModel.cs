/*
 * Lets the user edit weight, height, energy and portion-size units on a modal page. Init copies
 * the current values from UserSettings into local properties that the page binds to. Nothing is
 * written back until the close command runs: it copies the values to the settings, saves them and
 * pops the page with a true result.
 */
using System.Windows.Input;
using FoodJournal.Framework.Enums;
using FoodJournal.BL.Utils;
using FoodJournal.Helpers;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using Plugin.Messaging;

namespace FoodJournal.PageModels
{
    public class ChooseUnitsModalPageModel : BasePageModel
    {
        private WeightUnit weightUnit;
        private HeightUnit heightUnit;
        private EnergyUnit energyUnit;
        private PortionSizeUnit portionSizeUnit;

        public WeightUnit WeightUnit
        {
            get
            {
                return weightUnit;
            }
            set
            {
                if (weightUnit == value)
                    return;
                weightUnit = value;
                // Each unit setter also raises a change for CloseModalPageCommand, so bindings
                // fetch that command again after any unit changes.
                RaisePropertyChanged("CloseModalPageCommand");
                RaisePropertyChanged(nameof(WeightUnit));
            }
        }

        public HeightUnit HeightUnit
        {
            get
            {
                return heightUnit;
            }
            set
            {
                if (heightUnit == value)
                    return;
                heightUnit = value;
                RaisePropertyChanged("CloseModalPageCommand");
                RaisePropertyChanged(nameof(HeightUnit));
            }
        }

        public EnergyUnit EnergyUnit
        {
            get
            {
                return energyUnit;
            }
            set
            {
                if (energyUnit == value)
                    return;
                energyUnit = value;
                RaisePropertyChanged("CloseModalPageCommand");
                RaisePropertyChanged(nameof(EnergyUnit));
            }
        }

        public PortionSizeUnit PortionSizeUnit
        {
            get
            {
                return portionSizeUnit;
            }
            set
            {
                if (portionSizeUnit == value)
                    return;
                portionSizeUnit = value;
                RaisePropertyChanged("CloseModalPageCommand");
                RaisePropertyChanged(nameof(PortionSizeUnit));
            }
        }



        public ICommand LetsUsKnowCommand
        {
            get
            {
                return new SafeCommand(() =>
                {
                    Session.RecordEvent("ChooseUnits.LetsUsKnow");
                    PhoneActions.SendEmail("Units", this, null);
                });
            }
        }

        public ICommand CloseModalPageCommand
        {
            get
            {
                return new SafeCommand(ExecuteCloseModalPageCommand);
            }
        }

        /// <summary>
        /// Assigning through the setters raises change notifications. A unit that already equals
        /// the field's current value is skipped by the equality check.
        /// </summary>
        public override void Init(object initData)
        {
            var prof = UserSettings;
            this.WeightUnit = prof.WeightUnit;
            this.HeightUnit = prof.HeightUnit;
            this.EnergyUnit = prof.EnergyUnit;
            this.PortionSizeUnit = prof.PortionSizeUnit;
        }

        void ExecuteCloseModalPageCommand()
        {
            Session.RecordEvent("ChooseUnits.Close");
            var prof = UserSettings;
            prof.WeightUnit = this.WeightUnit;
            prof.HeightUnit = this.HeightUnit;
            // The comparison must run before EnergyUnit is overwritten; afterwards both values are
            // equal and the goal update would never happen.
            var energyUnitChanged = prof.EnergyUnit != this.EnergyUnit;
            prof.EnergyUnit = this.EnergyUnit;
            // As in Settings, the energy goal and the selected total follow the energy unit.
            if (energyUnitChanged)
                prof.UpdateEnergyGoals();
            prof.PortionSizeUnit = this.PortionSizeUnit;

            // The save runs after every unit has been copied, so one save stores all four units.
            // The page then closes with a Tuple<bool> holding true for the caller.
            UserSettingsRepository.SaveUserSettings();
            this.SafePopPageModel(new System.Tuple<bool>(true), true, true);
        }


    }
}
