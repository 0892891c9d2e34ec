/*
 * Shows recent workouts grouped into one row per day and routes taps to the right editor. Refresh
 * reads all workouts from Storage and keeps the last MaxWorkouts of them. It takes their distinct
 * dates, newest first, and updates PeriodViews in place instead of rebuilding it. Refresh runs on
 * Init, on every appearance, when the Settings or Workouts data file changes, and on Exercise
 * period messages. Each entry command goes through ExecuteEditEntryCommand, which picks a target
 * page by the entry's type.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Performance;
using FoodJournal.Helpers;
using FoodJournal.Messages;
using FoodJournal.Models;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.Services;
using Xamarin.Forms;

namespace FoodJournal.PageModels.Exercise
{
	[BootLimit(1)]
	public class WorkoutListPageModel : BasePageModel, ISplitMasterPage
	{
    	/// <summary>
    	/// Caps workouts, not days: Take runs before Distinct, so 40 workouts spread over 10 dates
    	/// give 10 rows.
    	/// </summary>
    	public const int MaxWorkouts = 40;

        private string _pageTitle;
        public string PageTitle
        {
            get { return _pageTitle; }
            set
            {
                if (string.Equals(_pageTitle, value, StringComparison.Ordinal))
                    return;

                _pageTitle = value;

                RaisePropertyChanged(nameof(PageTitle));
            }
        }

        public ObservableCollection<WorkoutDayModel> PeriodViews { get; } = new ObservableCollection<WorkoutDayModel>();

		public bool HasEntries
		{
			get { return PeriodViews.Count > 0; }
		}

		/// <summary>
		/// Read once when the page model is built and handed to every WorkoutDayModel that Refresh
		/// creates.
		/// </summary>
		public bool Inline = AppNavigation.Current.IsTablet;

		public bool ShowAddButton
		{
			get { return Device.RuntimePlatform != Device.Android; }
		}

		public ICommand AddEntryCommand
		{
			get
			{
				return new SafeCommand(
					() =>
					{
						Session.RecordEvent("WorkoutList.AddEntry");
						ExecuteEditEntryCommand(new EntryModelAdd(DateTime.Now.Date, Period.Exercise));
					});
			}
		}

		public ICommand EditEntryCommand
		{
			get
			{
				return new SafeCommand<EntryModel>(
					entry =>
					{
						Session.RecordEvent("WorkoutList.EditEntry");
						ExecuteEditEntryCommand(entry);
					});
			}
		}

		public override void Init(object initData)
        {
			Session.RecordTrace("WorkoutList.Init");
            Refresh();
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            Refresh();
        }

        protected override void Subscribe()
		{
			base.Subscribe();

			MessagingCenter.Subscribe<PeriodMessage>(this, nameof(PeriodMessage.ContentsChanged), PeriodContentsChanged);
		}

		protected override void Unsubscribe()
		{
			base.Unsubscribe();

			MessagingCenter.Unsubscribe<PeriodMessage>(this, nameof(PeriodMessage.ContentsChanged));

			// Day rows hold resources of their own, so each one is released when the page stops
			// listening.
			foreach (WorkoutDayModel vm in PeriodViews)
				vm.ReleaseResources();
		}

		protected override void OnDataFileChanged(DataMessage dataMessage)
		{
			Session.RecordTrace("WorkoutList.OnDataFileChanged");

			base.OnDataFileChanged(dataMessage);

			try
			{
				if (dataMessage.File == DataMessage.DataFile.Settings)
					Refresh();
				if (dataMessage.File == DataMessage.DataFile.Workouts)
					Refresh();
			}
			catch (Exception ex)
			{
				Logger.Warning(ex, "OnDataFileChanged");
			}
		}

		public void PeriodContentsChanged(PeriodMessage periodMessage)
		{
			Session.RecordTrace("WorkoutList.PeriodContentsChanged", periodMessage.Period.ToString());

			try
			{
				if (periodMessage.Period == Period.Exercise)
					Refresh();
				// Checked separately from the Period test, so a deletion message can both refresh
				// the list and return navigation to the root page.
				if (periodMessage.Kind == "Workout_Deleted")
					CoreMethods.PopToRoot();
			}
			catch (Exception ex)
			{
				Logger.Warning(ex, "PeriodContentsChanged");
			}
		}

		/// <summary>
		/// Dispatches on the runtime type with independent checks; a null model or any other
		/// EntryModel subtype does nothing.
		/// </summary>
		public void ExecuteEditEntryCommand(EntryModel model)
		{
			if (model is EntryModelWorkout)
			{
				var workout = model as EntryModelWorkout;
				SafePushPageModel<WorkoutPageModel>(new TransportEntryModel(workout.Workout));
			}

			if (model is EntryModelAd)
			{
				PaymentPopup.ShowPaymentPopup(this, "WorkoutAd");
			}

			if (model is EntryModelAdd || model is EntryModelNothingSelected)
				SafePushPageModel<ExerciseListPageModel>();
		}

		// methods ---------------------------------------------------------

		private void Refresh()
		{
			// Reverse then Take keeps the last 40 workouts in storage order before their dates are
			// reduced to a distinct, descending list.
			var dates = Storage.AllWorkouts().Reverse().Take(MaxWorkouts).Select(w => w.Date).Distinct().OrderByDescending(d => d).ToList();

			// ToArray takes a snapshot so rows can be removed from PeriodViews without changing
			// the sequence being enumerated.
			foreach (var vmToRemove in PeriodViews.Where(p => !dates.Contains(p.Date)).ToArray())
				PeriodViews.Remove(vmToRemove);

			// Merges sorted dates into the existing rows by position. Rows [D3, D1] with dates
			// [D3, D2, D1]: at i=0 D3 matches and is refreshed, at i=1 D1 differs so a D2 row is
			// inserted, and at i=2 D1 matches and is refreshed.
			int i = 0;
			foreach (var date in dates)
			{
				var vm = PeriodViews.Count > i ? PeriodViews[i] : null;
				if (vm == null || vm.Date != date)
					PeriodViews.Insert(i, new WorkoutDayModel(date, Inline));
				else
					vm.RefreshData(refreshExpanded: true);
				++i;
			}
		}

		/// <summary>
		/// Detail page a split view shows when no item is chosen: the exercise list, with no init
		/// data.
		/// </summary>
		public Tuple<Type, object> GetDefaultDetailPageModelTypeAndData()
		{
			return new Tuple<Type, object>(typeof(ExerciseListPageModel), null);
		}
	}
}
