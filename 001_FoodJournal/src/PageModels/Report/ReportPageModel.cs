/*
 * Builds the report's chart list from the user's daily goals each time the view appears, then asks
 * for a non-forced interstitial ad. Each goal that is kept becomes a ReportChartModel. Charts are
 * numbered from 1 in goal order.
 */
using System.Collections.Generic;
using System.Linq;
using FoodJournal.BL.Utils;
using FoodJournal.Framework.Models;
using FoodJournal.Models;
using FoodJournal.PageModels.Base;
using System;
using FoodJournal.BL.UserInteraction;
using Xamarin.Forms;

namespace FoodJournal.PageModels.Report
{
    public class ReportPageModel : BasePageModel
    {
        private List<ReportChartModel> dataList;
        public List<ReportChartModel> DataList
        {
            get { return dataList; }
            set
            {
                // LoadData always builds a new list with ToList, and Equals on a List compares
                // references, so every load raises the change.
                if (Equals(dataList, value))
                {
                    return;
                }

                dataList = value;
                RaisePropertyChanged(nameof(DataList));
            }
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            LoadData();
            InterstitialAdsService.Instance.ShowInterstitial(false);
        }

        private void LoadData()
        {
            int i = 1;

            // free users see only free part of list
            bool canLock = !AppStats.IsPremium;

            // Non-premium users lose the goals whose nutrition IsLockingNutrition flags. Because i
            // only increments inside Select, numbering stays consecutive over the goals that are
            // kept.
            DataList = UserSettings.DailyGoals
                .Where(p => !canLock || !UserSettingsUtils.IsLockingNutrition(p.NutritionPoint))
                .Select(param => new ReportChartModel(param.NutritionPoint, i++)).ToList();
        }
    }
}
