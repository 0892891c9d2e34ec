/*
 * Keeps a cache of day headers and an ordered list of meal view models for the journal's day view,
 * and rebuilds that list whenever a date and meal period are activated. Init, appearance, resume,
 * sync and period messages all lead into ActivateMealAsync. It runs one activation at a time
 * behind a semaphore, records LastDate and LastPeriod, and calls LoadDate to reconcile Periods
 * with the repository. LoadDate reuses matching view models, inserts missing ones and drops stale
 * ones for that day. When LoadSurroundingTokens is set, it also brackets the day with tokens for
 * the neighbouring days. Subclasses react to each load through ActivateMealAfterLoad.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FoodJournal.Helpers;
using FoodJournal.Messages;
using FoodJournal.Models;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using Xamarin.Forms;
using FoodJournal.Services;
using Plugin.Messaging;
using FreshMvvm;
using FoodJournal.Pages.Today;
using FoodJournal.Framework.Enums;
using FoodJournal.BL.Utils;
using System.Threading;
using FoodJournal.Framework.Performance;
using FoodJournal.Framework;
using FoodJournal.Framework.Logging;
using FoodJournal.Controls;
using FoodJournal.Extensions;
using FoodJournal.Resources;
using FoodJournal.BL.Store;
using FoodJournal.Database.Vision;
using FoodJournal.BL.Server;

namespace FoodJournal.PageModels.Today
{
	[BootLimit(1)]
	public abstract class MealCollectionPageModel : BasePageModel
	{
		/// <summary>
		/// Filled lazily by SetHeader and SetHeaderAsync, one entry per date; the list is cleared
		/// only when the settings file changes.
		/// </summary>
		public List<MealViewHeaderModel> Headers = new List<MealViewHeaderModel>();
		/// <summary>
		/// Kept ordered by date, and within a day in the repository's period order. With
		/// LoadSurroundingTokens it starts with a sentinel dated 1/1/0001 and holds one token for
		/// the day before and one for the day after the loaded day.
		/// </summary>
		protected List<MealViewModel> Periods = new List<MealViewModel>();

		String pageTitle;
		public String PageTitle {
			get {
				return pageTitle;
			}
			set {
				if (String.Equals(pageTitle, value, StringComparison.Ordinal))
					return;

				// field assignment
				pageTitle = value;

				// event raising
				RaisePropertyChanged("PageTitle");
			}
		}

		MealViewHeaderModel currentheader;
		public MealViewHeaderModel CurrentHeader {
			get {
				return currentheader;
			}
			set {
				if (object.Equals(currentheader, value))
					return;

				// field assignment
				currentheader = value;

				// event raising
				RaisePropertyChanged("CurrentHeader");
			}
		}

		ObservableCollection<MealView> periodViewModelViews;
		public ObservableCollection<MealView> PeriodViewModelViews {
			get {
				return periodViewModelViews;
			}
			set {
				if (object.Equals(periodViewModelViews, value))
					return;

				// field assignment
				periodViewModelViews = value;

				// event raising
				RaisePropertyChanged("PeriodViewModelViews");
			}
		}

		/// <summary>
		/// Builds a new collection from Periods on every read, so bindings only see changes when
		/// LoadDate raises PropertyChanged for this name.
		/// </summary>
		public ObservableCollection<MealViewModel> PeriodViewModels {
			get {
				return new ObservableCollection<MealViewModel>(Periods);
			}
		}

		/// <summary>
		/// Turned off while ActivateMealAsync runs; ActivateMealAsync also reads it to tell that
		/// another activation is in progress.
		/// </summary>
		bool swipingEnabled = true;

		public bool SwipingEnabled
		{ 
			get
			{
				return swipingEnabled;
			}
			set
			{
				if (swipingEnabled == value)
					return;

				// field assignment
				swipingEnabled = value;

				// event raising
				RaisePropertyChanged("SwipingEnabled");
			}
		}

		/// <summary>
		/// When true, LoadDate adds the sentinel and the neighbouring-day tokens to Periods.
		/// </summary>
		public bool LoadSurroundingTokens;
		/// <summary>
		/// Passed to every header and to the view models of the loaded day; neighbouring-day tokens
		/// always get false.
		/// </summary>
		public bool Inline = false;
		/// <summary>
		/// Both tasks are kept so ViewIsAppearingAsync and AppResumedAsync can wait for earlier
		/// loading before activating again.
		/// </summary>
		Task initTask = null;
		Task viewIsAppearingTask = null;

		public DateTime LastDate;
		public Period LastPeriod = Period.None;
		IMealRepository mealRepository;
		/// <summary>
		/// Static, so the 30-minute throttle in ActivateAppropriateTab is shared by every instance.
		/// </summary>
		static DateTime LastActivated;

		/// <summary>
		/// Single slot, so concurrent activations run one after another instead of interleaving
		/// their edits of Periods.
		/// </summary>
		private SemaphoreSlim activateSemaphore = new SemaphoreSlim(1, 1);

		public abstract void ActivateMealAfterLoad(DateTime date, Period period);

		#region Initialization

		/// <summary>
		/// mealRepository is set before InitAsync starts because the activation it triggers reads
		/// it; the task is not awaited here.
		/// </summary>
		public override void Init(object initData)
		{
			mealRepository = IOCContainer.Resolve<IMealRepository>();
			initTask = InitAsync();
		}

		protected override void Subscribe()
		{
			base.Subscribe();

			NavigationMessage.Subscribe(this, NavigationMessage.Message.AppResumed, AppResumed);
			MessagingCenter.Subscribe<PeriodMessage>(this, "DisplayRequested", DisplayRequested);
			MessagingCenter.Subscribe<PeriodMessage>(this, "ContentsChanged", PeriodContentsChanged);
		}

		/// <summary>
		/// Releases the resources of cached headers and meals but leaves them in their lists.
		/// </summary>
		protected override void Unsubscribe()
		{
			base.Unsubscribe();

			NavigationMessage.Unsubscribe(this, NavigationMessage.Message.AppResumed);
			MessagingCenter.Unsubscribe<PeriodMessage>(this, "DisplayRequested");
			MessagingCenter.Unsubscribe<PeriodMessage>(this, "ContentsChanged");

			foreach (var model in Headers)
				model.ReleaseResources();
			
			foreach (var model in Periods)
				model.ReleaseResources();
		}

		void AppResumed(NavigationMessage message)
		{
			AppResumedAsync();
		}

		protected override void OnDataFileChanged(DataMessage dataMessage)
		{
			Session.RecordTrace("MealCollection.OnDataFileChanged");
			base.OnDataFileChanged(dataMessage);
			try
			{
				// Only changes to the Settings file drop the cached headers and meals. The day is
				// reloaded here only when the change came from a sync, and otherwise it reloads on
				// the next appearance, when Periods is empty.
				if (dataMessage.File != DataMessage.DataFile.Settings)
					return;
				foreach (var model in Headers)
					model.ReleaseResources();
				Headers.Clear();
				foreach (var model in Periods)
					model.ReleaseResources();
				Periods.Clear();
				if (dataMessage.FromSync)
				{
					Session.RecordTrace("MealCollection.OnDataFileChanged");
					ActivateMealAsync(LastDate, LastPeriod);
				}
			}
			catch (Exception ee)
			{
				Logger.Warning(ee, "OnDataFileChanged");
			}
		}

		/// <summary>
		/// Period.None means the whole day changed, so the current date and period are reloaded. A
		/// deleted entry or note also pops navigation to the root page, and both can happen for one
		/// message.
		/// </summary>
		public void PeriodContentsChanged(PeriodMessage periodMessage)
		{
			Session.RecordTrace("MealCollection.PeriodContentsChanged", periodMessage.Period.ToString());
			try
			{
				if (periodMessage.Period == Period.None)
				{
					ActivateMealAsync(LastDate, LastPeriod);
				}
				if (periodMessage.Kind == "Entry_Deleted" || periodMessage.Kind == "Note_Deleted")
				{
					CoreMethods.PopToRoot(true);
				}
			}
			catch (Exception ee)
			{
				Logger.Warning(ee, "PeriodContentsChanged");
			}
		}

		protected override void ViewIsAppearing(object sender, EventArgs e)
		{
			base.ViewIsAppearing(sender, e);
			viewIsAppearingTask = ViewIsAppearingAsync();
		}

		void DisplayRequested(PeriodMessage PeriodMessage)
        {
			Session.RecordTrace("MealCollection.DisplayRequested", PeriodMessage.Period.ToString());
			ActivateMealAsync(PeriodMessage.Date, PeriodMessage.Period);
		}
        #endregion

		/// <summary>
		/// Jumps to today's current meal at most once every 30 minutes; for example, a resume 10
		/// minutes after the last activation returns at once.
		/// </summary>
		async Task ActivateAppropriateTab()
		{
			if (LastActivated.AddMinutes(30) > DateTime.Now)
			{
				return;
			}
			await Task.Delay(500);
			LastActivated = DateTime.Now;
			var cp = UserSettingsUtils.GetCurrentPeriod(UserSettings.SelectedMeals, DateTime.Now);
			await ActivateMealAsync(DateTime.Now.Date, cp);
		}

		/// <summary>
		/// Food items open the food editor, notes open a text popup, ads open the payment popup,
		/// and add or empty placeholders open search for the entry's date and period.
		/// </summary>
		public void ExecuteEditEntryCommand(EntryModel model)
		{
			if (model is EntryModelFoodItem)
			{
				Session.RecordEvent("MealCollection.EditEntry", "Food", new Dictionary<string, string> { ["Type"] = "Food" });
				var modelFood = model as EntryModelFoodItem;
				this.SafePushPageModel<FoodItemPageModel>(new TransportEntryModel(modelFood.Entry), true);
			}
			if (model is EntryModelNote)
			{
				Session.RecordEvent("MealCollection.EditEntry", "Note", new Dictionary<string, string> { ["Type"] = "Note" });
				var date = model.Date;
				var period = model.Period;
				var note = Storage.GetPeriodNote(date, period);
				var popup = new EditorPopupPageModel(AppResources.Input_Notes, null)
				{
					EditorText = note
				};
				popup.DialogDismissed += (a, text) =>
				{
					// An emptied editor deletes the note, and the resulting Note_Deleted message
					// makes PeriodContentsChanged pop to the root page.
					if (text == "")
						text = null;
					Storage.SetPeriodNote(date, period, text);
					if (text == null)
						PeriodMessage.SendContentsChanged(date, period, "Note_Deleted");
					else
						PeriodMessage.SendContentsChanged(date, period, "Note");
				};
				CoreMethods.ShowPopup<EditorPopup>(this, popup);
			}
			if (model is EntryModelAd)
			{
				Session.RecordEvent("MealCollection.EditEntry", "Ad", new Dictionary<string, string> { ["Type"] = "Ad" });
				PaymentPopup.ShowPaymentPopup(this, false, "MealAd", false);
			}
			if (model is EntryModelAdd || model is EntryModelNothingSelected)
			{
				Session.RecordEvent("MealCollection.EditEntry", "Add", new Dictionary<string, string> { ["Type"] = "Add" });
				this.SafePushPageModel<SearchPageModel>(new Tuple<DateTime, Period>(model.Date, model.Period), false, true);
			}

		}

		#region Methods

		/// <summary>
		/// Same lookup as SetHeaderAsync, but it loads a new header's periods synchronously;
		/// CurrentHeader is assigned only when it differs.
		/// </summary>
		protected MealViewHeaderModel SetHeader(DateTime date)
		{
			var header = Headers.Where(h => h.Date == date).FirstOrDefault();
			if (header == null)
			{
				header = new MealViewHeaderModel(date, Inline);
				Headers.Add(header);
				header.LoadPeriods();
			}
			if (CurrentHeader != header)
				CurrentHeader = header;
			return header;
		}

		/// <summary>
		/// Called only from ActivateMealAsync, under its semaphore, because it awaits between edits
		/// of Periods.
		/// </summary>
		async Task LoadDate()
		{
			Session.RecordTrace("MealCollection.LoadDate");
			var date = LastDate;
			await SetHeaderAsync(date);
			var previousDate = date.AddDays(-1);
			var nextDate = date.AddDays(1);
			var changed = false;
			var index = 0;
			// The sentinel has the smallest possible date, so for any later date the scan below
			// stops at index 1 or more and Periods[index - 1] exists.
			if (LoadSurroundingTokens && Periods.Count == 0)
			{
				Periods.Insert(0, new MealViewModel(new DateTime(1, 1, 1), Period.None, false, ExecuteEditEntryCommand, mealRepository, false));
			}
			// index ends at the first entry dated on or after date. For example, with [sentinel,
			// token for the 2nd, Breakfast on the 3rd, Lunch on the 3rd] and date the 3rd, index
			// is 2.
			while (index < Periods.Count && Periods[index].Date < date)
				index++;
			// The previous-day token carries that day's last period, or Period.None when the day
			// has none, in which case it is not refreshed; its refresh is not awaited.
			if (LoadSurroundingTokens && Periods[index - 1].Date != previousDate)
			{
				var previousPeriods = await mealRepository.GetDatePeriods(previousDate);
				var lastPeriod = (previousPeriods.Count > 0) ? previousPeriods[previousPeriods.Count - 1] : Period.None;
				var meal = new MealViewModel(previousDate, lastPeriod, false, ExecuteEditEntryCommand, mealRepository, true);
				if (lastPeriod != Period.None)
					meal.RefreshDataAsync(true, "Construct");
				Periods.Insert(index++, meal);
				changed = true;
			}
			var datePeriods = await mealRepository.GetDatePeriods(date);
			foreach (var period in datePeriods)
			{
				var model = (Periods.Count > index) ? Periods[index] : null;
				// An entry already matching date and period is kept. Otherwise a new view model is
				// inserted in front of whatever is there, which pushes out-of-order entries of the
				// same day past the loop for removal below.
				if (model == null || (model.Date != date) || model.Period != period)
				{
					var meal = new MealViewModel(date, period, Inline, ExecuteEditEntryCommand, mealRepository, false);
					await meal.RefreshDataAsync(true, "Construct");
					Periods.Insert(index, meal);
					changed = true;
				}
				index++;
			}
			// Entries for this date left after the repository's periods are stale; for example, if
			// Dinner was removed from a day with Breakfast, Lunch and Dinner, its old entry is
			// dropped here.
			while (index < Periods.Count && Periods[index].Date == date)
			{
				Periods.RemoveAt(index);
				changed = true;
			}
			if (LoadSurroundingTokens)
			{
				// The next-day token carries that day's first period; an existing entry already
				// dated nextDate is kept as the token.
				if (index == Periods.Count || Periods[index].Date != nextDate)
				{
					var nextPeriods = await mealRepository.GetDatePeriods(nextDate);
					var firstPeriod = (nextPeriods.Count > 0) ? nextPeriods[0] : Period.None;
					var meal = new MealViewModel(nextDate, firstPeriod, false, ExecuteEditEntryCommand, mealRepository, true);
					if (firstPeriod != Period.None)
						meal.RefreshDataAsync(true, "Construct");
					Periods.Insert(index++, meal);
					changed = true;
				}
			}
			// Views are rebuilt only when the list changed, with each MealView bound to its view
			// model in list order.
			if (changed)
			{
				var pvms = new ObservableCollection<MealView>();
				foreach (var pvm in Periods)
				{
					var period = new MealView { BindingContext = pvm };
					pvms.Add(period);
				}
				PeriodViewModelViews = pvms;
				RaisePropertyChanged("PeriodViewModels");
			}
			// Runs even when nothing changed, so subclasses and the header reselect LastPeriod
			// after every activation.
			ActivateMealAfterLoad(date, LastPeriod);
			CurrentHeader.SelectPeriod(LastPeriod);
			Session.RecordTrace("MealCollection.LoadDate D");
		}

		#endregion
		async Task InitAsync()
		{
			Session.RecordTrace("MealCollection.Init");
			var date = DateTime.Today;
			var meal = UserSettingsUtils.GetCurrentPeriod(UserSettings.SelectedMeals, DateTime.Now);
			LastActivated = DateTime.Now;
			await ActivateMealAsync(date, meal);
			Session.RecordTrace("MealCollection.Init D");
		}

		async Task ViewIsAppearingAsync()
		{
			if (initTask != null)
			{
				await initTask;
			}
			try
			{
				Session.RecordTrace("MealCollection.ViewIsAppearingAsync");
				// At most one entry means nothing beyond the sentinel is loaded, for example after
				// a settings change cleared Periods, so today is loaded again.
				if (Periods.Count <= 1)
				{
					await ActivateMealAsync(DateTime.Today, LastPeriod);
				}
				else
				{
					CurrentHeader.Recalculate();
					Session.RecordTrace("MealCollection.ViewIsAppearingAsync", $"Periods {Periods.Count}");
					// Iterates a snapshot because each await lets another activation change
					// Periods during the loop.
					foreach (var mvm in Periods.ToList())
					{
						await mvm.RefreshDataAsync(true, "Parent.ViewIsAppearing");
					}
				}
				await LongActionCoordinator.DownloadDB(this, true, null);
				Task.Run(() => VisionDatabase.Load());
				App.CheckFirstScreenOpened();
				var store = StoreInfo.Instance; // Prime the thing
				this.ShowNextFeedbackUI();
				Task.Run(() =>
				{
					MoreFoodService.CheckSupported(SiteRequester.MakeOne);
				});
			}
			catch (Exception ee)
			{
				Logger.Warning(ee, "ViewIsAppearingAsync");
			}
			Session.RecordTrace("MealCollection.ViewIsAppearingAsync D");
		}

		/// <summary>
		/// Waits for init and any appearance load so the tab jump does not race them.
		/// </summary>
		async Task AppResumedAsync()
		{
			Session.RecordTrace("MealCollection.AppResumed");
			{
				if (initTask != null)
				{
					await initTask;
				}
				if (viewIsAppearingTask != null)
				{
					await viewIsAppearingTask;
				}
				await ActivateAppropriateTab();
			}
			Session.RecordTrace("MealCollection.AppResumed D");
		}

		protected async Task ActivateMealAsync(DateTime date, Period period)
		{
			var morewait = false;
			// Swiping is off only while another activation holds the semaphore; on iOS, a request
			// for a different date then waits an extra 500 ms after getting the semaphore.
			if (!SwipingEnabled && date != LastDate)
			{
				Session.RecordEvent("Inconsistency in ActivateMealAsync (coming from journal?)");
				morewait = Device.RuntimePlatform == Device.iOS;
			}
			await activateSemaphore.WaitAsync();
			if (morewait)
			{
				await Task.Delay(500);
			}
			SwipingEnabled = false;
			try
			{
				// Period.None picks the day's first period when moving forward in time and its
				// last otherwise. For example, going from the 2nd to the 3rd lands on the 3rd's
				// first meal, and going back from the 3rd to the 2nd lands on the 2nd's last meal.
				if (period == Period.None)
				{
					var datePeriods = await mealRepository.GetDatePeriods(date);
					if (LastDate < date)
						period = datePeriods[0];
					else
						period = datePeriods[datePeriods.Count - 1];
				}
				LastDate = date;
				LastPeriod = period;
				await LoadDate();
			}
			catch (Exception e)
			{
				Logger.Warning(e, new Dictionary<string, string> { ["date"] = date.ToString(), ["period"] = period.ToString(), ["istoday"] = (date.Date == DateTime.Today).ToString() }, "ActivateMealAsync");
			}
			// Reached after success or a logged failure, so a failed load never leaves swiping off
			// or the semaphore held.
			SwipingEnabled = true;
			activateSemaphore.Release();
		}

		/// <summary>
		/// Reuses the cached header for the date, or creates one and loads its periods from the
		/// repository before making it current.
		/// </summary>
		protected async Task<MealViewHeaderModel> SetHeaderAsync(DateTime date)
		{
			var header = Headers.Where(h => h.Date == date).FirstOrDefault();
			if (header == null)
			{
				header = new MealViewHeaderModel(date, Inline);
				Headers.Add(header);
				await header.LoadPeriodsAsync(mealRepository);
			}
			if (CurrentHeader != header)
				CurrentHeader = header;
			return header;
		}

	}
}
