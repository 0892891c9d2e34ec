/*
 * Offers nutrition points to pick from and returns the tapped one to the previous page. Init lists
 * every available option except those already selected in user settings, using the kilojoule set
 * when the energy unit is Kj. A list passed in as init data replaces the options and clears the
 * exclusions, so all of its items are shown. Without premium, locking options are marked locked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Models;
using FoodJournal.PageModels.Base;
using Xamarin.Forms;
using System.Linq;
using FoodJournal.BL.Utils;

namespace FoodJournal.PageModels.Settings
{
	public class SelectNutritionsPageModel : BaseSelectSingleItemPageModel<NutritionPoint>
	{

		protected override void ExecuteItemSelectedCommand(SelectableItemModel<NutritionPoint> model)
		{
			base.ExecuteItemSelectedCommand(model);

			// A locked item keeps the page open. Only an unlocked one is returned, wrapped in a
			// one-element tuple.
			if (!model.IsLocked)
				SafePopPageModel(new Tuple<NutritionPoint>(model.Item), true, true);
		}

		public override void Init(object initData)
		{
			var showLocks = !AppStats.IsPremium;
			Items = new ObservableCollection<SelectableItemModel<NutritionPoint>>();
			var existingItems = UserSettings.SelectedProperties;
			var allItems = UserSettingsUtils.AvailableNutritionOptions(UserSettings.EnergyUnit == EnergyUnit.Kj);

			if (initData is List<NutritionPoint>)
			{
				allItems = (List<NutritionPoint>)initData;
				existingItems = new List<NutritionPoint>(); //empty existing items
			}

			foreach (var allItem in allItems)
				if (!existingItems.Contains(allItem))
					Items.Add(new NutritionParameterModel(allItem, showLocks && UserSettingsUtils.IsLockingNutrition(allItem)));
		}
	}
}
