/*
 * Holds the rows of one meal period on one date as an observable collection of EntryModel items
 * (meal time, food items, note, ad, and an add or placeholder row), plus the period's total for
 * the selected nutrition point. RefreshData rebuilds the rows from Storage when a ContentsChanged
 * PeriodMessage names this date and either this period or Period.None. RecalcRequested, subscribed
 * only with AddButtonInline, goes through a 50 ms debounce to RefreshDataAsync, which then only
 * refreshes totals and relative amounts. Adds and edits are handed to the EditEntryAction delegate
 * supplied by the owner, and ReleaseResources drops the subscriptions and empties the collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FoodJournal.Framework;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Models;
using FoodJournal.Helpers;
using FoodJournal.Messages;
using FoodJournal.Models;
using FoodJournal.MvvmHelpers;
using FoodJournal.Resources;
using Xamarin.Forms;
using FoodJournal.Framework.Structs;

namespace FoodJournal.PageModels.Today
{
	public class MealViewModel : BaseCollectionModel<EntryModel>
	{
		public DateTime Date;
		public Period Period;
		ImageSource _MealImage;
		public ImageSource MealImage
		{
			get
			{
				return _MealImage;
			}
			set
			{
				if (Equals(_MealImage, value))
				{
					return;
				}

				_MealImage = value;
				OnPropertyChanged(nameof(MealImage));
			}
		}

		public string PeriodText
		{
			get
			{
				return LocalizationUtils.GetLocalizedText(Period) + (Date == DateTime.Today ? "" : " *");
			}
		}

		string _PeriodNumberTitle;
		public string PeriodNumberTitle
		{
			get
			{
				return _PeriodNumberTitle;
			}
			set
			{
				if (string.Equals(_PeriodNumberTitle, value, StringComparison.Ordinal))
				{
					return;
				}

				_PeriodNumberTitle = value;
				OnPropertyChanged(nameof(PeriodNumberTitle));
			}
		}

		string _PeriodNumber;
		public string PeriodNumber
		{
			get
			{
				return _PeriodNumber;
			}
			set
			{
				if (string.Equals(_PeriodNumber, value, StringComparison.Ordinal))
				{
					return;
				}

				_PeriodNumber = value;
				OnPropertyChanged(nameof(PeriodNumber));
			}
		}

		public bool AddButtonInline;
		public bool HasEntries
		{
			get
			{
				// Counts every row, including time, note, ad, placeholder and add rows, so with
				// AddButtonInline it is true even for a period with no food.
				return Count > 0;
			}
		}

		public bool ShowAddButton
		{
			get
			{
				// The separate add button shows only when the add row is not inline and the
				// platform is not Android.
				return !AddButtonInline && Device.RuntimePlatform != Device.Android;
			}
		}

		bool _IsToken;
		public bool IsToken
		{
			get
			{
				return _IsToken;
			}
			set
			{
				if (_IsToken == value)
				{
					return;
				}
				_IsToken = value;
				OnPropertyChanged(nameof(IsToken));
			}
		}

		public ICommand AddEntryCommand
		{
			get
			{
				return new SafeCommand(() =>
				{
					Session.RecordEvent("Meal.AddEntry");

					// Adding reuses the edit path: an EntryModelAdd for this date and period is
					// passed to EditEntryAction like an existing entry.
					EditEntryAction(new EntryModelAdd(Date, Period));
				});
			}
		}

		public Action<EntryModel> EditEntryAction;

		public ICommand EditEntryCommand
		{
			get
			{
				return new SafeCommand<EntryModel>(item =>
				{
					Session.RecordEvent("Meal.EditEntry");

					EditEntryAction(item);
				});
			}
		}

		public override string ToString()
		{
			return $"{Date} - {Period}";
		}

		private FoodJournal.Framework.IMealRepository mealRepository;

		public MealViewModel(DateTime Date, Period Period, bool AddButtonInline, Action<EntryModel> EditEntryAction, FoodJournal.Framework.IMealRepository mealRepository, bool isToken = false)
		{
			this.Date = Date;
			this.Period = Period;
			this.AddButtonInline = AddButtonInline;
			this.EditEntryAction = EditEntryAction;
			this.mealRepository = mealRepository;
			IsToken = isToken;

			// As in the header, the recalc subscription follows AddButtonInline, and
			// ReleaseResources repeats the same check to unsubscribe.
			MessagingCenter.Subscribe<PeriodMessage>(this, "ContentsChanged", PeriodContentsChanged);

			if (AddButtonInline)
			{
				MessagingCenter.Subscribe<PeriodMessage>(this, "RecalcRequested", RecalcRequested);
			}
		}

		public void ReleaseResources()
		{
			MessagingCenter.Unsubscribe<PeriodMessage>(this, "ContentsChanged");
			if (AddButtonInline)
			{
				MessagingCenter.Unsubscribe<PeriodMessage>(this, "RecalcRequested");
			}
			// Dropping the image and all rows after unsubscribing leaves the model empty, with no
			// further messages arriving to refill it.
			MealImage = null;
			Clear();
		}

		public void PeriodContentsChanged(PeriodMessage periodMessage)
		{
			Session.RecordTrace("Meal.PeriodContentsChanged", periodMessage.Period.ToString());
			try
			{
				if (periodMessage.Date != Date)
				{
					return;
				}

				// Period.None in a message is treated as "all periods of this date".
				if (periodMessage.Period == Period || periodMessage.Period == Period.None)
				{
					RefreshData(true, "PeriodContentsChanged");
				}
			}
			catch (Exception ex)
			{
				Logger.Warning(ex, "PeriodContentsChanged");
			}
		}

		public void RecalcRequested(PeriodMessage periodMessage)
		{
			Session.RecordTrace("Meal.RecalcRequested", periodMessage.Period.ToString());

			if (periodMessage.Date != Date)
			{
				return;
			}

			if (periodMessage.Period != Period && periodMessage.Period != Period.None)
			{
				return;
			}

			// The returned Task is not awaited; StartRecalc catches and logs its own exceptions
			// after the delay.
			StartRecalc();
		}

		/// <summary>
		/// Each meal model has its own 50 ms debounce window, so a request for another meal during
		/// that window still recalculates that meal.
		/// </summary>
		bool recalcpending = false;
		async Task StartRecalc()
		{
			if (recalcpending)
			{
				return;
			}

			recalcpending = true;

			await Task.Delay(50);
			try
			{
				Session.RecordTrace("Meal.StartRecalc");

				recalcpending = false;

				// Passes ContentsChanged as false, so the row list is kept as is and only totals
				// and each food row's Recalc are refreshed.
				await RefreshDataAsync(false, "StartRecalc");
			}
			catch (Exception ex)
			{
				Logger.Warning(ex, "StartRecalc");
			}
		}

		public void RefreshData(bool ContentsChanged, string Context)
		{
			// Nothing is read or changed for a Period.None model.
			if (Period == Period.None)
			{
				return;
			}

			Session.RecordTrace("Meal.Refresh", $"Ctx {Context}");

			NutritionPoint totalProperty = UserSettings.SelectedNutritionPoint;
			var entries = Storage.GetPeriodEntries(Date, Period);
			// Largest value of the selected nutrition point among the period's entries, passed to
			// every food row's constructor and Recalc; it stays 0 when no nutrition point is
			// selected or the period is empty.
			float? highamount = 0;

			if (totalProperty == NutritionPoint.None)
			{
				PeriodNumberTitle = "";
				PeriodNumber = "";
			}
			else
			{
				SingleIfTotal periodTotal = Storage.GetPeriodPropertyValue(Date, Period, totalProperty);

				PeriodNumber = periodTotal.ToUIString();
				// The "Total" label appears only when ToUIString returns a non-empty string, so a
				// period with nothing to total shows neither label nor number.
				PeriodNumberTitle = string.IsNullOrEmpty(PeriodNumber) ? "" : AppResources.Total;

				if (entries.Count > 0)
				{
					highamount = entries.Max(e => e.GetPropertyValue(totalProperty));
				}
			}

			// Only a contents change rebuilds the rows; otherwise the existing rows are kept and
			// just recalculated below.
			if (ContentsChanged)
			{
				var list = new List<EntryModel>();

				List<NutritionPoint> properties = null;
				if (UserSettings.ShowNutritionDetails)
				{
					properties = UserSettings.SelectedProperties;
				}

				foreach (var model in entries.Select(i => new EntryModelFoodItem(i, properties, totalProperty, highamount)))
				{
					list.Add(model);
				}

				// The time row goes first and only when food rows exist, so an empty period shows
				// no meal time.
				if (UserSettings.ShowMealTime && list.Count > 0)
				{
					var time = Storage.GetPeriodTime(Date, Period);
					var item = new EntryModelTime(Date, Period, time);
					list.Insert(0, item);
				}

				var note = Storage.GetPeriodNote(Date, Period);
				if (note != null)
				{
					list.Add(new EntryModelNote(Date, Period, note));
				}

				// The ad row needs at least one earlier row, food or note, so a period holding
				// only a note still gets an ad on a non-premium account at banner level 2.
				if (list.Count > 0 && !AppStats.IsPremium && AppStats.CurrentBannerLevel == 2)
				{
					list.Add(new EntryModelAd(Date, Period));
				}

				// Inline rows end the list: a placeholder only when nothing else was added, then
				// the add row. Two foods with meal time and a note give time, food, food, note,
				// add, with the ad before add when it applies.
				if (AddButtonInline)
				{
					if (list.Count == 0)
					{
						list.Add(new EntryModelNothingSelected(Date, Period));
					}
					list.Add(new EntryModelAdd(Date, Period));
				}

				// The new list goes to MergeOneChange with Equals as the comparer and the Context
				// string; HasEntries is raised by hand because it is computed from Count.
				this.MergeOneChange(list, (one, two) => one.Equals(two), model => model, Context);

				OnPropertyChanged(new PropertyChangedEventArgs("HasEntries"));
			}

			// Runs on every refresh, rebuilt or not, so existing food rows pick up the new
			// highamount.
			foreach (var item in this)
			{
				if (item is EntryModelFoodItem)
				{
					(item as EntryModelFoodItem).Recalc(highamount);
				}
			}

			Session.RecordTrace("Meal.Refresh.Done");
		}

		public async Task RefreshDataAsync(bool ContentsChanged, string Context)
		{
			if (Period == Period.None)
			{
				return;
			}

			Session.RecordTrace("Meal.Refresh", $"Ctx {Context}");

			NutritionPoint totalProperty = UserSettings.SelectedNutritionPoint;
			// Entries come from the repository, with the third argument set when rows are not
			// being rebuilt; the period total, time and note are still read from Storage.
			var entries = await mealRepository.GetPeriodEntries(Date, Period, !ContentsChanged);
			float? highamount = 0;

			if (totalProperty == NutritionPoint.None)
			{
				PeriodNumberTitle = "";
				PeriodNumber = "";
			}
			else
			{
				SingleIfTotal periodTotal = Storage.GetPeriodPropertyValue(Date, Period, totalProperty);

				PeriodNumber = periodTotal.ToUIString();
				PeriodNumberTitle = string.IsNullOrEmpty(PeriodNumber) ? "" : AppResources.Total;

				if (entries.Count > 0)
				{
					highamount = entries.Max(e => e.GetPropertyValue(totalProperty));
				}
			}

			if (ContentsChanged)
			{
				var list = new List<EntryModel>();

				List<NutritionPoint> properties = null;
				if (UserSettings.ShowNutritionDetails)
				{
					properties = UserSettings.SelectedProperties;
				}

				foreach (var model in entries.Select(i => new EntryModelFoodItem(i, properties, totalProperty, highamount)))
				{
					list.Add(model);
				}

				if (UserSettings.ShowMealTime && list.Count > 0)
				{
					var time = Storage.GetPeriodTime(Date, Period);
					var item = new EntryModelTime(Date, Period, time);
					list.Insert(0, item);
				}

				var note = Storage.GetPeriodNote(Date, Period);
				if (note != null)
				{
					list.Add(new EntryModelNote(Date, Period, note));
				}

				if (list.Count > 0 && !AppStats.IsPremium && AppStats.CurrentBannerLevel == 2)
				{
					list.Add(new EntryModelAd(Date, Period));
				}

				if (AddButtonInline)
				{
					if (list.Count == 0)
					{
						list.Add(new EntryModelNothingSelected(Date, Period));
					}
					list.Add(new EntryModelAdd(Date, Period));
				}

				this.MergeOneChange(list, (one, two) => one.Equals(two), model => model, Context);

				OnPropertyChanged(new PropertyChangedEventArgs("HasEntries"));
			}

			foreach (var item in this)
			{
				if (item is EntryModelFoodItem)
				{
					(item as EntryModelFoodItem).Recalc(highamount);
				}
			}

			Session.RecordTrace("Meal.Refresh.Done");
		}
	}
}
