/*
 * Backs the weight page. It builds a weight graph whose taps, like the add-entry button, open an
 * editing popup for one day's measurement. The popup reports back through DialogClosing: an update
 * is written with UpsertWeightMeasurement and a delete with DeleteWeightMeasurement, and in both
 * cases the graph is rebuilt. The graph is also rebuilt when weight or settings data changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using FoodJournal.Controls;
using FoodJournal.Framework.Utils;
using FoodJournal.Framework.Models;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.Extensions;
using FoodJournal.Models;
using FoodJournal.Messages;
using FoodJournal.BL.UserInteraction;

namespace FoodJournal.PageModels.Weight
{
    public class WeightPageModel : BasePageModel
    {        
        List<SelectableFoodItemModel> items;
        public List<SelectableFoodItemModel> Items
        {
            get => items;
            set
            {
                if (Equals(items, value))
                    return;
                items = value;
                RaisePropertyChanged(nameof(IsItemListEmpty));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// True when Items is null or has no entries.
        /// </summary>
        public bool IsItemListEmpty => Items == null || Items.Count == 0;

        /// <summary>
        /// Opens the editor for today, with the time of day removed by DateTime.Now.Date.
        /// </summary>
        public ICommand AddEntryCommand => new SafeCommand(() => { Session.RecordEvent("Weight.AddEntry"); ExecuteEditEntryCommand(DateTime.Now.Date); } );

        WeightGraphModel graph;
        public WeightGraphModel Graph
        {
            get => graph;
            set
            {
                if (Equals(graph, value))
                    return;
                graph = value;
                RaisePropertyChanged();
            }
        }

        public WeightPageModel() 
        {
            Refresh();
        }

        protected override void OnDataFileChanged(DataMessage dataMessage)
        {
            Session.RecordTrace("Weight.OnDataFileChanged");
            base.OnDataFileChanged(dataMessage);
            // Only changes to the weight or settings data rebuild the graph; changes to other
            // files are ignored.
            if (dataMessage.File != DataMessage.DataFile.Weight && dataMessage.File != DataMessage.DataFile.Settings) return;
            Refresh();
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            InterstitialAdsService.Instance.ShowInterstitial(false, 1);
        }

        void Refresh()
        {
            // Each refresh creates a new graph model, and the callback passed to it opens the
            // editor for the tapped date.
            Graph = new WeightGraphModel(d => ExecuteEditEntryCommand(d));
        }

        private void ExecuteEditEntryCommand(DateTime date)
        {
            Session.RecordTrace("Weight.Edit", date.ToDateUIString());
            var measurement = Storage.FindWeightMeasurement(date);
            var isnew = measurement == null;
            // When nothing is stored for the date, a new measurement with weight 0 is created and
            // the popup is told it cannot be deleted.
            if (measurement == null)
            {
                measurement = new WeightMeasurement(date, 0F, false);
            }
            var popupPageModel = new WeightMeasurementPopupModel(this, measurement, !isnew);
            // Before raising UPDATE the popup writes the edited date and weight into measurement,
            // so the upsert here stores that same edited object.
            popupPageModel.DialogClosing += (a, action) =>
            {
                if (action == WeightMeasurementPopupModel.UPDATE)
                {
                    Session.RecordEvent("Weight.Edit", date.ToDateUIString(), new Dictionary<string, string> { { "Type", "Update" } });
                    Storage.UpsertWeightMeasurement(measurement);
                    Refresh();
                }
                if (action == WeightMeasurementPopupModel.DELETE)
                {
                    Session.RecordEvent("Weight.Edit", date.ToDateUIString(), new Dictionary<string, string> { { "Type", "Delete" } });
                    Storage.DeleteWeightMeasurement(measurement);
                    Refresh();
                }
            };

            CoreMethods.ShowPopup<WeightMeasurementPopup>(this, popupPageModel);
        }       
    }
}
