/*
 * Backs the popup that edits one weight measurement. The constructor copies the measurement's
 * weight into a BodyWeightModel in the user's unit and its date into Date. Ok checks the weight,
 * writes the date and weight back into the same measurement object and raises DialogClosing with
 * UPDATE. Delete asks for confirmation before raising DELETE, and Cancel closes without raising
 * any event.
 */
using System;
using System.Windows.Input;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.Extensions;
using FoodJournal.Helpers;
using FoodJournal.Resources;
using FoodJournal.Models;
using FoodJournal.Framework.Models;

namespace FoodJournal.PageModels
{
    public class WeightMeasurementPopupModel : BasePageModel
    {
        DateTime date;

        public string Title => AppResources.Weight;

        public BodyWeightModel Weight { get; } = new BodyWeightModel();

        public string Unit => LocalizationUtils.GetLocalizedText(UserSettings.WeightUnit);
        public DateTime Date
        {
            get => date;
            set
            {
                if (DateTime.Equals(date, value))
                    return;
                date = value;
                RaisePropertyChanged(nameof(OkCommand));
                RaisePropertyChanged(nameof(CancelCommand));
                RaisePropertyChanged();
            }
        }

        bool canDelete;
        public bool CanDelete
        {
            get => canDelete;
            set
            {
                if (canDelete == value)
                    return;
                canDelete = value;
                RaisePropertyChanged();
            }
        }

        public ICommand DeleteCommand => new SafeCommand(ExecuteDelete);

        public ICommand OkCommand => new SafeCommand(() => { Session.RecordEvent("WeightMeasurementPopup.Ok"); ExecuteCloseDialog(true); } );

        public ICommand CancelCommand => new SafeCommand(() => { Session.RecordEvent("WeightMeasurementPopup.Cancel"); ExecuteCloseDialog(false); } );

        /// <summary>
        /// The caller's measurement; it is changed in place only when Ok passes validation.
        /// </summary>
        WeightMeasurement WeightMeasurement;

        /// <summary>
        /// The owning page compares the event argument with these constants, so their values must
        /// stay distinct.
        /// </summary>
        public const string UPDATE = "REFRESH";
        public const string DELETE = "DELETE";

        public event EventHandler<string> DialogClosing;

        /// <summary>
        /// Page model used to show the confirmation and validation alerts.
        /// </summary>
        BasePageModel basepage;

        public WeightMeasurementPopupModel(BasePageModel basepage, WeightMeasurement measurement, bool CanDelete)
        {
            this.basepage = basepage;
            WeightMeasurement = measurement;
            Weight.Unit = UserSettings.WeightUnit;
            Weight.InnerValue = measurement.Weight;
            Date = measurement.Date;
            this.CanDelete = CanDelete;
        }

        private async void ExecuteDelete()
        {
            Session.RecordEvent("WeightMeasurementPopup.Delete");
            // Nothing happens unless the user confirms; only then is DELETE raised and the popup
            // closed.
            if (await basepage.DisplayAlert(AppResources.Alert_AreYouSure, AppResources.Alert_ItemWillBeRemoved, AppResources.Ok, AppResources.Cancel))
            {
                DialogClosing(this, DELETE);
                CoreMethods.ClosePopup();
            }
        }

        private void ExecuteCloseDialog(bool Success)
        {
            // An invalid weight on Ok shows a range alert and leaves the popup open so the user
            // can correct it.
            if (Success && !Weight.IsValid)
            {
                basepage.DisplayAlert(null, AppResources.Validation_WeightRange, AppResources.Ok);
            }
            else
            {
                if (Success)
                {
                    // The edited date goes into NewDate; this method does not change the
                    // measurement's Date.
                    WeightMeasurement.NewDate = Date;
                    WeightMeasurement.Weight = Weight.InnerValue;
                    DialogClosing(this, UPDATE);
                }
                CoreMethods.ClosePopup();
            }
        }
    }
}
