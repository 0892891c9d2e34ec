/*
 * Shows the journal as a list of day cards, each summarising one chosen nutrient for one date.
 * InitSegmentControl runs on Init and on settings changes; it fills the nutrient lists and makes
 * the first nutrient the selected one. InitJournal then loads today. Load-more appends the day
 * before the card that asked for it, refresh inserts the day after the first card, and changing
 * the nutrient rebuilds every shown day. Every day goes through LoadDayModel, which reads totals,
 * workouts, periods and entries from Storage and returns null on failure, so callers skip that
 * day. LoadDayModel reads _nutritionsList, which only InitSegmentControl sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FoodJournal.Framework;
using FoodJournal.Framework.Enums;
using FoodJournal.BL.UserInteraction;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Structs;
using FoodJournal.Framework.Utils;
using FoodJournal.Helpers;
using FoodJournal.Messages;
using FoodJournal.Models;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.BL.Utils;
using Xamarin.Forms;
using NutritionPoint = FoodJournal.Framework.Models.NutritionPoint;

namespace FoodJournal.PageModels.Journal
{
    public class JournalPageModel : BasePageModel
    {
        #region fields

        /// <summary>
        /// The user's selected nutrients, in settings order. Segment titles are matched back to
        /// items here, and the first item is the default selection.
        /// </summary>
        List<NutritionPoint> _nutritionsList;
        /// <summary>
        /// The nutrient every loaded day card is built for; InitSegmentControl sets it to the first
        /// selected nutrient, or to Calories when none are selected.
        /// </summary>
        NutritionPoint _selectedProperty;
        #endregion

        #region properties

        bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // A change is raised only when the value actually differs, so setting true twice
                // notifies once.
                if (_isBusy == value)
                    return;

                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Read from settings on every get, so it reflects the latest saved selection without being
        /// cached here.
        /// </summary>
        public List<NutritionPoint> DailyTargetProperties => UserSettings.SelectedProperties;

        List<NutritionParameterModel> _propertiesList;
        public List<NutritionParameterModel> PropertiesList
        {
            get => _propertiesList;
            set
            {
                if (Equals(_propertiesList, value))
                    return;

                _propertiesList = value;
                RaisePropertyChanged(nameof(PropertiesList));
            }
        }

        List<string> _nutritionsTitles;
        public List<string> NutritionsTitles
        {
            get => _nutritionsTitles;
            set
            {
                if (Equals(_nutritionsTitles, value))
                    return;

                _nutritionsTitles = value;
                // Visibility depends on the title count, so it is re-raised whenever the title
                // list is replaced.
                RaisePropertyChanged(nameof(IsNutritionTitlesSectionVisible));
                RaisePropertyChanged(nameof(NutritionsTitles));
            }
        }

        /// <summary>
        /// The nutrient switcher is shown only with two or more titles; with one nutrient there is
        /// nothing to switch to.
        /// </summary>
        public bool IsNutritionTitlesSectionVisible => NutritionsTitles.Count > 1;

        ObservableList<JournalDayModel> _journalItems;

        public ObservableList<JournalDayModel> JournalItems
        {
            get => _journalItems;
            set
            {
                if (Equals(_journalItems, value))
                    return;

                _journalItems = value;
                // Each command property builds a new SafeCommand on every get, so raising their
                // names makes bindings pick up fresh command objects along with the new list.
                RaisePropertyChanged(nameof(SelectedNutritionChangedCommand));
                RaisePropertyChanged(nameof(RefreshCommand));
                RaisePropertyChanged(nameof(JournalItems));
            }
        }

        public ICommand SelectedNutritionChangedCommand
            => new SafeCommand<string>(ExecuteSelectedNutritionChangedCommand);

        public ICommand OpenCommand
            => new SafeCommand<Tuple<DateTime, Period>>(ExecuteSelectJournalDayCommand);

        public ICommand LoadMoreCommand
            => new SafeCommand<JournalDayModel>(ExecuteLoadMoreCommand);

        public ICommand RefreshCommand
            => new SafeCommand(ExecuteRefreshCommand);

        public ICommand SendWeekJournalCommand
            => new SafeCommand(ExecuteSendWeekJournalCommand);

        public override void Init(object initData)
        {
            // Only prepares the nutrient lists and the selection; day cards are loaded separately
            // by InitJournal.
            InitSegmentControl();
        }

        protected override void OnDataFileChanged(DataMessage dataMessage)
        {
            Session.RecordTrace("JournalPage.OnDataFileChanged");

            base.OnDataFileChanged(dataMessage);

            // Only a settings change rebuilds the nutrient lists and resets the selection to the
            // first nutrient; cards already shown are not reloaded here.
            if (dataMessage.File == DataMessage.DataFile.Settings)
            {
                InitSegmentControl();
            }
        }

        protected override void OnPremiumChanged(bool IsPremium)
        {
            base.OnPremiumChanged(IsPremium);

            if (JournalItems == null)
                return;

            // Each loaded day is set to unlocked whichever way the premium state changed; a later
            // reload through LoadDayModel applies the date rule again.
            foreach (var model in JournalItems)
                model.IsLocked = false;
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            InterstitialAdsService.Instance.ShowInterstitial(false);
        }
        #endregion

        #region methods

        public void InitJournal()
        {
            Session.RecordTrace("Journal.InitJournal");

            // The list is replaced by a single card for today; if today fails to load,
            // JournalItems keeps whatever it held before.
            var item = LoadDayModel(new JournalDayModel(this, _selectedProperty, DateTime.Today));
            if (item != null)
                JournalItems = new ObservableList<JournalDayModel>
                {
                    item
                };
        }

        void InitSegmentControl()
        {
            // True for non-premium users, who may not pick nutrients that UserSettingsUtils marks
            // as locking.
            var canLock = !AppStats.IsPremium;

            _nutritionsList = UserSettings.SelectedProperties;

            // Premium users get every selected nutrient here; others lose the locking ones.
            // NutritionsTitles below is built from the unfiltered list.
            PropertiesList = _nutritionsList
                .Where(p => !canLock || !UserSettingsUtils.IsLockingNutrition(p))
                .Select(param => new NutritionParameterModel(param, false))
                .ToList();

            NutritionsTitles = _nutritionsList
                .Select(i => i.GetLocalizedText())
                .ToList();

            // The selection falls back to Calories so LoadDayModel always has a nutrient to query.
            _selectedProperty = _nutritionsList.HasAny() ? _nutritionsList.First() : NutritionPoint.Calories;
        }

        /// <summary>
        /// Declared async void as a command handler, so the awaited work sits in a try block and
        /// failures are logged instead of escaping.
        /// </summary>
        async void ExecuteLoadMoreCommand(JournalDayModel model)
        {
            Session.RecordEvent("Journal.LoadMore", $"Items {JournalItems.Count}", new Dictionary<string, string>
            {
                { "JournalItems", JournalItems.Count.ToString() }
            });

            try
            {
                // UWP stops adding days once seven cards are shown; other platforms have no cap.
                // Both wait 250 ms before loading.
                if (Device.RuntimePlatform == Device.UWP)
                {
                    if (JournalItems.Count >= 7)
                        return;

                    await Task.Delay(250);
                }

                if (Device.RuntimePlatform != Device.UWP)
                    await Task.Delay(250);

                var date = model.Date;
                // The new card is the day before the card that triggered loading. For example, a
                // card for a Wednesday appends Tuesday at the end of the list.
                var newDate = date.AddDays(-1);
                var item = LoadDayModel(new JournalDayModel(this, _selectedProperty, newDate));
                // A failed load adds nothing, because LoadDayModel returns null without throwing.
                if (item != null)
                    JournalItems.Add(item);
            }
            catch (Exception e)
            {
                Logger.Warning(e, nameof(ExecuteLoadMoreCommand));
            }
        }

        void ExecuteRefreshCommand()
        {
            Session.RecordEvent("Journal.Refresh", $"Items {JournalItems.Count}", new Dictionary<string, string>
            {
                { "JournalItems", JournalItems.Count.ToString() }
            });

            IsBusy = true;

            // The day after the newest card is inserted at the top; with an empty list nothing is
            // added. For example, if the first card is today, tomorrow is inserted above it.
            if (JournalItems.Count > 0)
            {
                var date = JournalItems.First().Date;

                var newDate = date.AddDays(1);
                var item = LoadDayModel(new JournalDayModel(this, _selectedProperty, newDate));
                if (item != null)
                    JournalItems.Insert(0, item);
            }

            IsBusy = false;
        }

        void ExecuteSendWeekJournalCommand()
        {
            Session.RecordEvent("Journal.SendWeekJournal");

            SendMail(DateTime.Now.Date);
        }

        public void SendMail(DateTime date)
        {
            // Premium users, or the LockVideoMode setting, open the email page with a single date;
            // everyone else gets the free-trial dialog instead.
            if (AppStats.IsPremium || StaticSettings.LockVideoMode)
                this.SafePushPageModel<SendJournalEmailPageModel>(date);
            else
                PaymentPopup.ShowStartFreeTrialDialog(this, "JournalExpiredDate", true);
        }

        void ExecuteSelectJournalDayCommand(Tuple<DateTime, Period> tuple)
        {
            Session.RecordEvent("Journal.SelectJournalDay");

            var (date, period) = tuple;
            // A tapped day without a period opens at the meal period matching the current time and
            // the user's selected meals.
            if (period == Period.None)
                period = UserSettingsUtils.GetCurrentPeriod(UserSettings.SelectedMeals, DateTime.Now);

            // The app navigates home first, then asks the home page to show that date and period.
            NavigationMessage.Send(NavigationMessage.Message.NavigateHome);
            PeriodMessage.SendDisplayRequested(date.Date, period);
        }

        void ExecuteSelectedNutritionChangedCommand(string value)
        {
            // An empty title leaves the selection and all cards unchanged.
            if (string.IsNullOrEmpty(value))
                return;

            // The title is matched against the localized text of each selected nutrient; First
            // throws if no nutrient carries that exact title.
            _selectedProperty = !string.IsNullOrEmpty(value)
                ? _nutritionsList.First(i => i.GetLocalizedText().Equals(value))
                : NutritionPoint.None;

            // With no cards loaded yet, only the selection changes; later loads use it.
            if (JournalItems == null) 
                return;
            
            Session.RecordEvent("Journal.SelectedNutritionChanged", $"Items {JournalItems.Count}", new Dictionary<string, string>
            {
                { "JournalItems", JournalItems.Count.ToString() }
            });

            IsBusy = true;

            // Every shown day is rebuilt with the new nutrient, keeping the same dates in the same
            // order; a day that fails to load is left out.
            var list = new ObservableList<JournalDayModel>();
            // For example, cards for today, yesterday and the day before are rebuilt as three new
            // cards for the same dates, in the same order.
            foreach (var model in JournalItems)
            {
                var item = LoadDayModel(new JournalDayModel(this, _selectedProperty, model.Date));
                if (item != null)
                    list.Add(item);
            }
            
            // Assigning the whole new list raises one set of change notifications, instead of one
            // per replaced card.
            JournalItems = list;

            IsBusy = false;
        }

        /// <summary>
        /// Fills the given model in place and returns it, or returns null after logging if any
        /// Storage read or formatting throws.
        /// </summary>
        JournalDayModel LoadDayModel(JournalDayModel journalDayModel)
        {
            try
            {
                var date = journalDayModel.Date;
                var param = _selectedProperty;
                // With no selected nutrients, the nutrient is None, and headers, totals and entry
                // amounts are left blank.
                if (!_nutritionsList.HasAny())
                    param = NutritionPoint.None;

                journalDayModel.Property = param;

                // A null target means no goal is set for this nutrient, which leaves the
                // sub-header empty below.
                var dayGoal = UserSettings.GetDailyTarget(param);
                journalDayModel.DayGoal = dayGoal;
                var isLockedPeriods = false;

                //Calculate total
                var periodAmount = Storage.GetPropertyTotal(date, param);
                journalDayModel.AmountHeader =
                    param != NutritionPoint.None ? periodAmount.ToUIString() : "";

                if (dayGoal != null)
                {
                    // Goal minus eaten. For example, a goal of 2000 with 2300 eaten gives -300:
                    // the day is flagged as exceeded and the sub-header shows 300. With 1800
                    // eaten, it shows 200 remaining.
                    var totalAmount = dayGoal.Value - periodAmount.Total;
                    journalDayModel.TotalAmountExceeded = totalAmount < 0;

                    if (totalAmount < 0)
                        journalDayModel.AmountSubHeader = (-totalAmount).ToUIString();
                    else
                        journalDayModel.AmountSubHeader = totalAmount.ToUIString();
                }
                else
                {
                    journalDayModel.AmountSubHeader = string.Empty;
                }

                journalDayModel.JournalDayPeriodModels = new List<JournalDayPeriodModel>();

                // Workouts, when there are any, become an Exercise period that is always placed
                // first in the day's list.
                var workouts = Storage.GetDateWorkouts(date);
                if (workouts.Count > 0)
                {
                    var journalDayModelItem = new JournalDayPeriodModel();
                    var workoutTotal = Storage.GetPeriodPropertyValue(date, Period.Exercise, param);

                    journalDayModelItem.Period = Period.Exercise;
                    // The exercise total is negated because workouts take away from the day's
                    // amount rather than add to it.
                    journalDayModelItem.TotalAmount = -workoutTotal.Total;
                    foreach (var workout in workouts)
                    {
                        var caption = $"{workout.Text}, {workout.Minutes} {Resources.AppResources.minutes}";

                        var amount = string.Empty;
                        // Per-workout amounts are shown only for Calories and KiloJoule, both
                        // negated; kilojoules are the workout calories divided by
                        // Conversion.kCalPerKj. Any other nutrient shows an empty amount.
                        if (param == NutritionPoint.Calories)
                            amount = (-workout.Calories).ToUIString();

                        if (param == NutritionPoint.KiloJoule)
                            amount = (-workout.Calories / Conversion.kCalPerKj).ToUIString();

                        journalDayModelItem.Entries.Add(new JournalDayPeriodEntryModel
                        {
                            Caption = caption,
                            Amount = amount
                        });
                    }

                    journalDayModelItem.IsLocked = false;

                    journalDayModel.JournalDayPeriodModels.Add(journalDayModelItem);
                }

                // One period model is added per stored period for the date, after the exercise
                // period.
                foreach (var period in Storage.GetDatePeriods(date))
                {
                    var isLocked = false;
                    var journalDayModelItem = new JournalDayPeriodModel();
                    // With no nutrient, the period total is null rather than zero, so no total is
                    // shown.
                    var periodTotal = param == NutritionPoint.None ? (float?) null :
                        Storage.GetPeriodPropertyValue(date, period, param).Total;

                    journalDayModelItem.Period = period;
                    journalDayModelItem.TotalAmount = periodTotal;
                    journalDayModelItem.Note = Storage.GetPeriodNote(date, period);
                    journalDayModelItem.Time = Storage.GetPeriodTime(date, period);

                    foreach (var entry in Storage.GetPeriodEntries(date, period))
                    {
                        var journalDayPeriodEntryModel = new JournalDayPeriodEntryModel();
                        journalDayPeriodEntryModel.Caption = entry.EntryText;

                        var amount = param != NutritionPoint.None ? entry.GetPropertyValue(param).ToUIString() : string.Empty;
                        journalDayPeriodEntryModel.Amount = amount;

                        journalDayModelItem.Entries.Add(journalDayPeriodEntryModel);
                    }

                    journalDayModelItem.IsLocked = isLocked;
                    if (isLocked)
                    {
                        foreach (var entry in journalDayModelItem.Entries)
                            entry.Amount = string.Empty;

                        journalDayModelItem.TotalAmount = null;
                        isLockedPeriods = true;
                    }

                    journalDayModel.JournalDayPeriodModels.Add(journalDayModelItem);
                }

                journalDayModel.HasLockedPeriod = isLockedPeriods;
                if (isLockedPeriods)
                {
                    journalDayModel.DayGoal = null;
                    journalDayModel.AmountHeader = "";
                    journalDayModel.AmountSubHeader = "";
                }

                // Non-premium users see days after AppStats.LastEmailDate as locked; premium users
                // never do.
                journalDayModel.IsLocked = !AppStats.IsPremium && date > AppStats.LastEmailDate;

                return journalDayModel;
            }
            catch (Exception e)
            {
                Logger.Warning(e, nameof(LoadDayModel));

                return null;
            }
        }
        #endregion
    }
}
