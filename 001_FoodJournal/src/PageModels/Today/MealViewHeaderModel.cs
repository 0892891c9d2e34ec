/*
 * Backs the header above a day's meals: a date caption, one tab per meal period of that date, and
 * a running figure for the user's selected nutrition point against its daily target. Tabs are
 * built by LoadPeriods from Storage or by LoadPeriodsAsync from a repository, which then
 * recalculates at once. After construction the model reacts to PeriodMessage broadcasts through
 * MessagingCenter. Contents changes recalculate immediately, while recalc requests (subscribed
 * only when Inline) are debounced by a static flag. ReleaseResources must be called to drop those
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FoodJournal.BL.Utils;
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

namespace FoodJournal.PageModels.Today
{
	public class MealViewHeaderModel : BaseModel
	{
		public DateTime Date;
		public bool Inline;

		public string PageTitle
		{
			get
			{
				// Appends " *" to the caption for any date other than today, so a day that is not
				// today stays visibly marked.
				return LocalizationUtils.GetDateCaption(Date) + (Date == DateTime.Today ? "" : " *");
			}
		}

		string _DayNumberTitle;
		public string DayNumberTitle
		{
			get
			{
				return _DayNumberTitle;
			}
			set
			{
				if (string.Equals(_DayNumberTitle, value, StringComparison.Ordinal))
				{
					return;
				}

				_DayNumberTitle = value;
				OnPropertyChanged(nameof(DayNumberTitle));
			}
		}

		string _DayNumberTitleShort;
		public string DayNumberTitleShort
		{
			get
			{
				return _DayNumberTitleShort;
			}
			set
			{
				if (string.Equals(_DayNumberTitleShort, value, StringComparison.Ordinal))
				{
					return;
				}

				_DayNumberTitleShort = value;
				OnPropertyChanged(nameof(DayNumberTitleShort));
			}
		}

		string _DayNumber;
		public string DayNumber
		{
			get
			{
				return _DayNumber;
			}
			set
			{
				if (string.Equals(_DayNumber, value, StringComparison.Ordinal))
				{
					return;
				}

				_DayNumber = value;
				OnPropertyChanged(nameof(DayNumber));
			}
		}

		public ICommand MenuTappedCommand
		{
			get
			{
				return new SafeCommand(() =>
				{
					Session.RecordEvent("MealHeader.MenuTapped");

					NavigationMessage.Send(NavigationMessage.Message.OpenMenu);
				});
			}
		}

		List<MealTabItemModel> _PeriodTitles;
		public List<MealTabItemModel> PeriodTitles
		{
			get
			{
				return _PeriodTitles;
			}
			set
			{
				// Equals on a List compares references, so assigning a freshly built list always
				// raises PropertyChanged even when its contents match.
				if (Equals(_PeriodTitles, value))
				{
					return;
				}

				_PeriodTitles = value;
				OnPropertyChanged(nameof(PeriodTitles));
			}
		}

		public ICommand SelectPeriodCommand
		{
			get
			{
				// Only logs the chosen period and broadcasts a display request for this header's
				// date; marking the tab as selected is left to SelectPeriod.
				return new SafeCommand<MealTabItemModel>(tab =>
				{
					Session.RecordEvent("MealHeader.SelectPeriod", tab.Period.ToString(), new Dictionary<string, string> {
						{ "Period", tab.Period.ToString() }
					});

					PeriodMessage.SendDisplayRequested(Date, tab.Period);
				});
			}
		}

		/// <summary>
		/// Static, so the flag is shared by every header instance: while one header waits out its
		/// 250 ms window, StartRecalc in any other header returns without scheduling anything.
		/// </summary>
		static bool recalcpending = false;

		public MealViewHeaderModel(DateTime Date, bool Inline)
		{
			this.Date = Date;
			this.Inline = Inline;

			// Starts with an empty list so SelectPeriod and Recalculate can iterate PeriodTitles
			// before any load has run.
			PeriodTitles = new List<MealTabItemModel>(0);
			MessagingCenter.Subscribe<PeriodMessage>(this, "ContentsChanged", PeriodContentsChanged);

			// The recalc subscription depends on Inline, and ReleaseResources checks the same
			// field, so Inline has to keep its constructor value for the unsubscribe to match.
			if (Inline)
			{
				MessagingCenter.Subscribe<PeriodMessage>(this, "RecalcRequested", RecalcRequested);
			}
		}

		public void LoadPeriods()
		{
			// Periods are ordered by UserSettingsUtils.SortPeriods; every tab starts unselected,
			// and its bold flag comes from whether Storage holds data for that period.
			PeriodTitles = UserSettingsUtils.SortPeriods(Storage.GetDatePeriods(Date))
				.Select(p => new MealTabItemModel(p, Storage.PeriodHasData(Date, p), false))
				.ToList();
		}

		public async Task LoadPeriodsAsync(FoodJournal.Framework.IMealRepository mealRepository)
		{
			var newPeriodTitles = new List<MealTabItemModel>();
			// Unlike LoadPeriods, the repository order is kept as returned with no SortPeriods
			// pass, and PeriodHasData is awaited once per period in turn.
			var periods = await mealRepository.GetDatePeriods(Date);
			foreach (var period in periods)
			{
				var hasData = await mealRepository.PeriodHasData(Date, period);
				newPeriodTitles.Add(new MealTabItemModel(period, hasData, false));
			}
			PeriodTitles = newPeriodTitles;
			// RecalculateAsync queries PeriodHasData again for each tab and fills the day number,
			// so the new tabs get their bold state refreshed as well.
			await RecalculateAsync(mealRepository);
		}

		public void ReleaseResources()
		{
			MessagingCenter.Unsubscribe<PeriodMessage>(this, "ContentsChanged");

			if (Inline)
			{
				MessagingCenter.Unsubscribe<PeriodMessage>(this, "RecalcRequested");
			}
		}

		public void SelectPeriod(Period period)
		{
			foreach (MealTabItemModel tab in PeriodTitles)
			{
				tab.IsSelected = tab.Period == period;
			}
		}

		public void RecalcRequested(PeriodMessage periodMessage)
		{
			// The trace is written before the date check, so every subscribed header logs each
			// request, including ones for other dates.
			Session.RecordTrace("MealHeader.RecalcRequested", periodMessage.Period.ToString());

			if (periodMessage.Date != Date)
			{
				return;
			}

			StartRecalc();
		}

		async void StartRecalc()
		{
			if (recalcpending)
			{
				return;
			}

			// Set before the delay so requests arriving during the 250 ms wait return early and
			// collapse into this one Recalculate.
			recalcpending = true;

			await Task.Delay(250);
			try
			{
				// Cleared before Recalculate runs, so a request arriving during the calculation
				// opens a new window instead of being dropped.
				recalcpending = false;

				Recalculate();
			}
			catch (Exception ex)
			{
				Logger.Warning(ex, "StartRecalc");
			}
		}

		public void PeriodContentsChanged(PeriodMessage periodMessage)
		{
			Session.RecordTrace("MealHeader.PeriodContentsChanged", periodMessage.Period.ToString());
			try
			{
				if (periodMessage.Date != Date)
				{
					return;
				}

				// Contents changes skip the debounce used by RecalcRequested and recalculate at
				// once; any exception is logged as a warning instead of reaching the sender.
				Recalculate();
			}
			catch (Exception ex)
			{
				Logger.Warning(ex, "PeriodContentsChanged");
			}
		}

		public void Recalculate()
		{
			var totalProperty = UserSettings.SelectedNutritionPoint;

			foreach (MealTabItemModel tab in PeriodTitles)
			{
				tab.IsBolded = Storage.PeriodHasData(Date, tab.Period);
			}

			if (totalProperty == NutritionPoint.None)
			{
				DayNumberTitle = "";
				DayNumberTitleShort = "";
				DayNumber = "";
				return;
			}

			var amount = Storage.GetPropertyTotal(Date, totalProperty);
			var target = UserSettings.GetDailyTarget(totalProperty);
			// The total is rounded to a whole number with Math.Round's default midpoint-to-even
			// rule, so 1850.5 becomes 1850 and 1851.5 becomes 1852.
			var enteredAmount = (int)Math.Round(amount.Total);

			if (target == null)
			{
				DayNumberTitle = totalProperty.GetLocalizedText();
				DayNumberTitleShort = DayNumberTitle;
				DayNumber = enteredAmount.ToString();
			}
			else if (target >= enteredAmount)
			{
				// A target at or above the total shows the remainder: target 2000 and total 1850.4
				// round to 1850, so DayNumber is "150"; equal values give "0".
				DayNumberTitle = string.Format(AppResources.GoalUnder, totalProperty.GetLocalizedText());
				// The short title formats the resource with an empty argument and trims it,
				// leaving the goal wording without the nutrition name.
				DayNumberTitleShort = string.Format(AppResources.GoalUnder, "").Trim();

				var lessAmount = target - enteredAmount;
				DayNumber = lessAmount.ToString();
			}
			else
			{
				// Above the target the excess is shown instead: target 2000 and total 2100.6 round
				// to 2101, giving "101".
				DayNumberTitle = string.Format(AppResources.GoalOver, totalProperty.GetLocalizedText());
				DayNumberTitleShort = string.Format(AppResources.GoalOver, "").Trim();

				var overAmount = enteredAmount - target;
				DayNumber = overAmount.ToString();
			}
		}

		/// <summary>
		/// Mirrors Recalculate but reads each tab's data flag and the day's total from the
		/// repository instead of Storage; the daily target still comes from UserSettings.
		/// </summary>
		async Task RecalculateAsync(FoodJournal.Framework.IMealRepository mealRepository)
		{
			var totalProperty = UserSettings.SelectedNutritionPoint;

			foreach (MealTabItemModel tab in PeriodTitles)
			{
				var hasData = await mealRepository.PeriodHasData(Date, tab.Period);
				tab.IsBolded = hasData;
			}

			if (totalProperty == NutritionPoint.None)
			{
				DayNumberTitle = "";
				DayNumberTitleShort = "";
				DayNumber = "";
				return;
			}

			var amount = await mealRepository.GetPropertyTotal(Date, totalProperty);
			var target = UserSettings.GetDailyTarget(totalProperty);
			var enteredAmount = (int)Math.Round(amount.Total);

			if (target == null)
			{
				DayNumberTitle = totalProperty.GetLocalizedText();
				DayNumberTitleShort = DayNumberTitle;
				DayNumber = enteredAmount.ToString();
			}
			else if (target >= enteredAmount)
			{
				DayNumberTitle = string.Format(AppResources.GoalUnder, totalProperty.GetLocalizedText());
				DayNumberTitleShort = string.Format(AppResources.GoalUnder, "").Trim();

				var lessAmount = target - enteredAmount;
				DayNumber = lessAmount.ToString();
			}
			else
			{
				DayNumberTitle = string.Format(AppResources.GoalOver, totalProperty.GetLocalizedText());
				DayNumberTitleShort = string.Format(AppResources.GoalOver, "").Trim();

				var overAmount = enteredAmount - target;
				DayNumber = overAmount.ToString();
			}
		}
	}
}
