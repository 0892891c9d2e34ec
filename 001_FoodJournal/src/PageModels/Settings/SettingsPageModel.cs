/*
 * Backs the settings screen. Most properties read from and write through to UserSettings or
 * AppStats, and each stored change goes through SaveChanges, which saves the settings and
 * broadcasts a DataFileChanged message for the settings file. Flags such as ShowSignIn,
 * ShowSignedInShort and ShowProfilePicture are computed on each read, so the setters and message
 * handlers that change their inputs raise change notifications for them by name. Init builds the
 * meal, reminder and weekday lists once, while ViewIsAppearing rebuilds the nutrition list every
 * time the view shows. Pickers opened from here hand their results back through ReverseInit, which
 * switches on the result's type, updates settings, reloads the matching list and saves.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FoodJournal.BL.Pictures;
using FoodJournal.BL.UserInteraction;
using FoodJournal.BL.Utils;
using FoodJournal.Controls;
using FoodJournal.Extensions;
using FoodJournal.Framework;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Models;
using FoodJournal.Framework.Utils;
using FoodJournal.Helpers;
using FoodJournal.Messages;
using FoodJournal.Models;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.Pages.Settings;
using FoodJournal.Resources;
using FoodJournal.Services;
using Xamarin.Forms;

namespace FoodJournal.PageModels.Settings
{
    /// <summary>
    /// Apart from the list fields, this class keeps little state of its own. Most properties are
    /// views onto UserSettings, so a value changed elsewhere shows in the view only after the
    /// matching RaisePropertyChanged.
    /// </summary>
    public class SettingsPageModel : BasePageModel
    {
        #region Fields

        /// <summary>
        /// Starts true, so the sign-in and profile-picture sections show until ShowFirstSections is
        /// set to false.
        /// </summary>
        bool showFirstSections = true;
        bool showFullAccountInfo;
        ObservableList<MealTimeModel> mealtimeList;
        ObservableList<NutritionParameterModel> nutritionParamsList;
        ReminderData newReminder;
        ObservableList<ReminderModel> remindersList;
        ObservableList<SelectableItemModel<DayOfWeek>> dayOfWeekSource;

        #endregion

        #region Properties

        public bool ShowFirstSections
        {
            get { return showFirstSections; }
            // ShowSignIn and ShowProfilePicture are raised as well because both getters AND this
            // flag with another condition.
            set
            {
                if (showFirstSections == value)
                    return;

                showFirstSections = value;
                RaisePropertyChanged("ShowSignIn");
                RaisePropertyChanged("ShowProfilePicture");
                RaisePropertyChanged("ShowFirstSections");
            }
        }

        public bool ShowSignIn
        {
            // True only while the first sections are shown and no email is logged in.
            get { return ShowFirstSections && !IsSignedIn; }
        }

        public bool IsSignedIn
        {
            // Sign-in is judged only by LoggedInEmail, so a null email and an empty one both count
            // as signed out.
            get { return !String.IsNullOrEmpty(SignedInUser); }
        }

        public bool ShowFullAccountInfo
        {
            get { return showFullAccountInfo; }
            // ShowSignedInShort and ShowSignedInFull are raised here because both getters read
            // this flag.
            set
            {
                if (showFullAccountInfo == value)
                    return;

                showFullAccountInfo = value;
                RaisePropertyChanged("ShowSignedInShort");
                RaisePropertyChanged("ShowSignedInFull");
                RaisePropertyChanged("ShowFullAccountInfo");
            }
        }

        public bool ShowSignedInShort
        {
            // The short and full account views never show together, and neither shows when signed
            // out. For example, signed in with ShowFullAccountInfo false gives short true and full
            // false.
            get { return IsSignedIn && !ShowFullAccountInfo; }
        }

        public bool ShowSignedInFull
        {
            get { return IsSignedIn && ShowFullAccountInfo; }
        }

        public string SignedInUser
        {
            get { return AppStats.LoggedInEmail; }
        }

        public string FromName
        {
            get { return UserSettings.FromName; }
            set
            {
                // The comparison is ordinal, so changing only the letter case counts as a change
                // and is saved, while an identical string skips both the save and the
                // notification.
                if (String.Equals(FromName, value, StringComparison.Ordinal))
                    return;

                UserSettings.FromName = value;
                SaveChanges();
                RaisePropertyChanged("FromName");
            }
        }

        public string LastSync
        {
            // The caption is formatted on each read, so it changes on screen only when LastSync is
            // raised: after SyncNow finishes and each time the view appears.
            get { return LocalizationUtils.GetDateTimeCaption(AppStats.LastSync); }
        }

        public System.Windows.Input.ICommand SignInCommand
        {
            get
            {
                // A new command is built on every read of the property. It hands the onboarding
                // settings page a sign-in goal paired with 0.
                return this.SafePushPageModelCommand<OnboardingSettingsPageModel>(() =>
                    new Tuple<OnboardingGoalModel, int>(WelcomePageModel.MakeSignInGoal(), 0), false, true);
            }
        }

        public System.Windows.Input.ICommand ShowFullAccountInfoCommand
        {
            get
            {
                return new SafeCommand(() =>
                {
                    Session.RecordEvent("Settings.ShowFullAccountInfo");
                    ShowFullAccountInfo = true;
                });
            }
        }

        public System.Windows.Input.ICommand SyncNowCommand
        {
            get
            {
                return new SafeCommand(() =>
                {
                    Session.RecordEvent("Settings.SyncNow");
                    // The callback raises LastSync so the sync caption is re-read once the sync
                    // action reports back.
                    LongActionCoordinator.SyncNow(this, () => { RaisePropertyChanged("LastSync"); });
                });
            }
        }

        public System.Windows.Input.ICommand SignOutCommand
        {
            get
            {
                return new SafeCommand(() =>
                {
                    Session.RecordEvent("Settings.SignOut");
                    // The first argument is false here and true in ExecuteDeleteAccountCommand,
                    // and that is the only difference between the two calls.
                    LongActionCoordinator.SignOut(false, this, null, null);
                });
            }
        }

        public System.Windows.Input.ICommand DeleteAccountCommand
        {
            get
            {
                return new SafeCommand(ExecuteDeleteAccountCommand);
            }
        }

        public ImageSource ProfilePicture
        {
            // Fetched from PictureService on every read. ProfilePictureChanged raises this
            // property so the view fetches it again.
            get { return PictureService.GetProfileImage(); }
        }

        public bool ShowProfilePicture
        {
            get { return (ShowFirstSections && PictureService.ShowProfilePicture); }
        }

        public bool HasProfilePicture
        {
            get { return PictureService.HasProfilePicture; }
        }

        public string TakePhotoLabel
        {
            // Depends on HasProfilePicture, so ProfilePictureChanged raises both properties.
            get { return HasProfilePicture ? AppResources.Settings_ChangePicture : AppResources.Settings_TakePicture; }
        }

        public System.Windows.Input.ICommand TakePhotoCommand
        {
            get
            {
                return
                    new SafeCommand(() =>
                    {
                        // The two flags are recorded as their bool ToString forms, "True" or
                        // "False".
                        Session.RecordEvent("Settings.TakePhoto", null, new Dictionary<string, string> { { "HasProfilePicture", HasProfilePicture.ToString() }, { "IsSignedIn", IsSignedIn.ToString() } });
                        // This command does not refresh any bindings itself. The picture
                        // properties are raised only when the ProfilePictureChanged message
                        // reaches ProfilePictureChanged.
                        PictureService.TakeProfilePicture(RequestPermissionsFromSetting);
                    });
            }
        }

        public System.Windows.Input.ICommand DeletePhotoCommand
        {
            get
            {
                return
                    new SafeCommand(() =>
                    {
                        Session.RecordEvent("Settings.DeletePhoto");
                        PictureService.DeleteProfilePicture();
                    });
            }
        }

        public ObservableList<MealTimeModel> MealtimeList
        {
            get { return mealtimeList; }
            set
            {
                // The static Equals treats two nulls as equal and otherwise defers to the list's
                // own Equals. An equal list skips the notification.
                if (Equals(mealtimeList, value))
                    return;

                mealtimeList = value;
                RaisePropertyChanged("MealtimeList");
            }
        }

        public System.Windows.Input.ICommand ChooseMealsCommand
        {
            get
            {
                // The event is recorded when the binding reads this property, not when the command
                // runs. AddNutritionCommand does the same.
                Session.RecordEvent("Settings.ChooseMeals");

                return
                    this.SafePushPageModelCommand<SelectMealtimesPageModel>(() =>
                        UserSettings.SelectedMeals, true, true);
            }
        }

        public ObservableList<NutritionParameterModel> NutritionParamsList
        {
            get { return nutritionParamsList; }
            set
            {
                if (Equals(nutritionParamsList, value))
                    return;

                nutritionParamsList = value;
                // IsNutritionlistEmpty and SelectedTotal are raised too, because both getters read
                // this list.
                RaisePropertyChanged("IsNutritionlistEmpty");
                RaisePropertyChanged("SelectedTotal");
                RaisePropertyChanged("NutritionParamsList");
            }
        }

        public bool IsNutritionlistEmpty
        {
            // A null list counts as empty. That is the state before the first ViewIsAppearing
            // calls LoadNutrition.
            get { return (NutritionParamsList == null || NutritionParamsList.Count == 0); }
        }

        public bool ShowTotal
        {
            // No flag is stored. Showing the total simply means some nutrition point other than
            // None is selected.
            get { return UserSettings.SelectedNutritionPoint != NutritionPoint.None; }
            set
            {
                if (ShowTotal == value)
                    return;

                // Turning this on selects the first selected property. For example, with [A, B]
                // selected it picks A. With no properties it selects None, so ShowTotal still
                // reads false. Turning it off selects None.
                SelectTotal((value && UserSettings.SelectedProperties.Count > 0) ? UserSettings.SelectedProperties[0] : NutritionPoint.None, true);
                RaisePropertyChanged("ShowTotal");
            }
        }

        public NutritionParameterModel SelectedTotal
        {
            get
            {
                var list = NutritionParamsList;
                if (list == null)
                    return null;

                // Matched by Item. The result is null when the selected point is not in the list,
                // for example when it is None.
                return list.FirstOrDefault(e => e.Item == UserSettings.SelectedNutritionPoint);
            }
            set
            {
                if (Equals(SelectedTotal, value))
                    return;

                // A null value leaves the setting alone but still raises the notification, so the
                // view re-reads the real selection.
                if (value != null)
                    SelectTotal(value.Item, true);

                RaisePropertyChanged("SelectedTotal");
            }
        }

        public bool ShowMealTime
        {
            get { return UserSettings.ShowMealTime; }
            set
            {
                if (ShowMealTime == value)
                    return;

                // The setters that save share one order: write to UserSettings, then SaveChanges
                // to store and broadcast, then notify the view.
                UserSettings.ShowMealTime = value;
                SaveChanges();
                RaisePropertyChanged("ShowMealTime");
            }
        }

        public bool ShowNutritionDetails
        {
            get { return UserSettings.ShowNutritionDetails; }
            set
            {
                if (ShowNutritionDetails == value)
                    return;

                UserSettings.ShowNutritionDetails = value;
                SaveChanges();
                RaisePropertyChanged("ShowNutritionDetails");
            }
        }

        public System.Windows.Input.ICommand AddNutritionCommand
        {
            get
            {
                Session.RecordEvent("Settings.AddNutrition");
                return this.SafePushPageModelCommand<SelectNutritionsPageModel>(null, true, true);
            }
        }

        public System.Windows.Input.ICommand RemoveNutritionCommand
        {
            get
            {
                // The command's parameter is the nutrition row being removed, which
                // ExecuteRemoveNutritionCommand receives as its model.
                return new SafeCommand<NutritionParameterModel>(ExecuteRemoveNutritionCommand);
            }
        }

        public WeightUnit WeightUnit
        {
            get { return UserSettings.WeightUnit; }
            set
            {
                if (WeightUnit == value)
                    return;

                UserSettings.WeightUnit = value;
                SaveChanges();
                RaisePropertyChanged("WeightUnit");
            }
        }

        public HeightUnit HeightUnit
        {
            get { return UserSettings.HeightUnit; }
            set
            {
                if (HeightUnit == value)
                    return;

                UserSettings.HeightUnit = value;
                SaveChanges();
                RaisePropertyChanged("HeightUnit");
            }
        }

        public EnergyUnit EnergyUnit
        {
            get { return UserSettings.EnergyUnit; }
            set
            {
                if (EnergyUnit == value)
                    return;

                UserSettings.EnergyUnit = value;
                // No SaveChanges call appears here. UpdateEnergyUnits updates the energy goals,
                // rebuilds the nutrition list and saves.
                UpdateEnergyUnits();
                RaisePropertyChanged("EnergyUnit");
            }
        }

        public PortionSizeUnit PortionSizeUnit
        {
            get { return UserSettings.PortionSizeUnit; }
            set
            {
                if (PortionSizeUnit == value)
                    return;

                UserSettings.PortionSizeUnit = value;
                SaveChanges();
                RaisePropertyChanged("PortionSizeUnit");
            }
        }

        public ReminderData NewReminder
        {
            get { return newReminder; }
            set
            {
                if (Equals(newReminder, value))
                    return;

                newReminder = value;
                RaisePropertyChanged("NewReminder");
            }
        }

        public ObservableList<ReminderModel> RemindersList
        {
            get { return remindersList; }
            set
            {
                if (Equals(remindersList, value))
                    return;

                remindersList = value;
                RaisePropertyChanged("RemindersList");
            }
        }

        public System.Windows.Input.ICommand AddNewReminderCommand
        {
            get { return new SafeCommand(() => {
                Session.RecordEvent("Settings.AddNewReminder");
                // A new reminder starts at the current hour with zero minutes, so at 14:37 it
                // starts at 14:00. It is added to UserSettings only if the edit dialog is
                // confirmed.
                ExecuteEditReminderCommand(new ReminderModel(new ReminderData { Time = new TimeSpan(DateTime.Now.Hour, 0, 0) }));
            }); }
        }

        public System.Windows.Input.ICommand RemoveReminderCommand
        {
            get { return new SafeCommand<ReminderModel>(ExecuteRemoveReminderCommand); }
        }

        public System.Windows.Input.ICommand EditReminderCommand
        {
            get { return new SafeCommand<ReminderModel>((reminder) => {
                Session.RecordEvent("Settings.EditReminder");
                ExecuteEditReminderCommand(reminder);
            }); }
        }

        public bool WeeklyReportsEnabled
        {
            // Reads false while signed out, even when the stored flag is true. That is why
            // LoggedInUserChanged raises it.
            get { return IsSignedIn && UserSettings.WeeklyReportsEnabled; }
            set
            {
                // The check uses the derived getter. While signed out, setting false does nothing.
                // Setting true stores the flag and saves, yet the getter still reads false until
                // the user signs in.
                if (WeeklyReportsEnabled == value)
                    return;

                // Defaults are filled in before the flag is stored, so the single SaveChanges
                // below covers both.
                if (value)
                    InitializeWeeklyReportSettings();

                UserSettings.WeeklyReportsEnabled = value;
                SaveChanges();
                RaisePropertyChanged("WeeklyReportsEnabled");
            }
        }

        public bool OccasionalUpdatesEnabled
        {
            get { return UserSettings.OccasionalUpdatesEnabled; }
            set
            {
                if (OccasionalUpdatesEnabled == value)
                    return;

                UserSettings.OccasionalUpdatesEnabled = value;
                SaveChanges();
                RaisePropertyChanged("OccasionalUpdatesEnabled");
            }
        }

        public SelectableItemModel<DayOfWeek> DayOfWeek
        {
            // Finds the entry in DayOfWeekSource whose day matches the stored weekday. This needs
            // DayOfWeekSource to be set, which Init does through LoadDaysOfWeek.
            get { return DayOfWeekSource.Where((i) => (i.Item == UserSettings.WeeklyReportDayOfWeek)).FirstOrDefault(); }
            set
            {
                if (Equals(DayOfWeek, value))
                    return;

                if (value != null)
                {
                    // A null value stores nothing, but the notification below still makes the view
                    // re-read the stored day.
                    UserSettings.WeeklyReportDayOfWeek = value.Item;
                    SaveChanges();
                }

                RaisePropertyChanged("DayOfWeek");
            }
        }

        public ObservableList<SelectableItemModel<DayOfWeek>> DayOfWeekSource
        {
            get { return dayOfWeekSource; }
            set
            {
                if (Equals(dayOfWeekSource, value))
                    return;

                dayOfWeekSource = value;
                // DayOfWeek is raised because the selected entry has to be found again in the new
                // list.
                RaisePropertyChanged("DayOfWeek");
                RaisePropertyChanged("DayOfWeekSource");
            }
        }

        public TimeSpan TimeOfDay
        {
            get { return UserSettings.WeeklyReportTimeOfDay; }
            set
            {
                if (TimeSpan.Equals(TimeOfDay, value))
                    return;

                UserSettings.WeeklyReportTimeOfDay = value;
                SaveChanges();
                RaisePropertyChanged("TimeOfDay");
            }
        }

        public bool IncludeEntriesLocked
        {
            // Locked for users who are not premium. OnPremiumChanged raises this when premium
            // status changes.
            get { return !AppStats.IsPremium; }
        }

        public bool IncludeEntries
        {
            get { return UserSettings.WeeklyReportIncludeEntries; }
            set
            {
                if (IncludeEntries == value)
                    return;

                UserSettings.WeeklyReportIncludeEntries = value;
                SaveChanges();
                RaisePropertyChanged("IncludeEntries");
            }
        }

        public bool IncludeSomeoneElse
        {
            get { return UserSettings.WeeklyReportIncludeSomeoneElse; }
            set
            {
                if (IncludeSomeoneElse == value)
                    return;

                UserSettings.WeeklyReportIncludeSomeoneElse = value;
                SaveChanges();
                RaisePropertyChanged("IncludeSomeoneElse");
            }
        }

        public string EmailAddresses
        {
            get { return UserSettings.AdditionalToEmails; }
            set
            {
                if (String.Equals(EmailAddresses, value, StringComparison.Ordinal))
                    return;

                UserSettings.AdditionalToEmails = value;
                SaveChanges();
                RaisePropertyChanged("EmailAddresses");
            }
        }

        public System.Windows.Input.ICommand IncludeEntriesTappedCommand
        {
            get
            {
                return new SafeCommand(() =>
                {
                    Session.RecordEvent("Settings.IncludeEntriesTapped");
                    // A tap while locked opens the payment popup under the key
                    // "IncludeReportEntries". A tap while unlocked only records the event.
                    if (IncludeEntriesLocked)
                        PaymentPopup.ShowPaymentPopup(this, "IncludeReportEntries");
                });
            }
        }
        #endregion
        #region Initialization

        public SettingsPageModel()
        {
        }

        protected override void Subscribe()
        {
            // Each registration here is removed by name in Unsubscribe, so a new subscription
            // needs a matching removal there.
            base.Subscribe();

            MessagingCenter.Subscribe<PictureService>(this, "ProfilePictureChanged", ProfilePictureChanged);

            DataMessage.Subscribe(this, DataMessage.Message.LoggedInUserChanged, LoggedInUserChanged);
        }


        protected override void Unsubscribe()
        {
            base.Unsubscribe();

            MessagingCenter.Unsubscribe<PictureService>(this, "ProfilePictureChanged");

            DataMessage.Unsubscribe(this, DataMessage.Message.LoggedInUserChanged);
        }

        /// <summary>
        /// initData is not used. Nutrition is not loaded here. ViewIsAppearing loads it, so
        /// NutritionParamsList stays null until the view first appears.
        /// </summary>
        public override void Init(object initData)
        {
            LoadMeals();
            LoadReminders();
            LoadDaysOfWeek();
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // The nutrition list is rebuilt on every appearance, so changes to UserSettings made
            // while this view was hidden show up when it returns.
            LoadNutrition();
            RaisePropertyChanged("LastSync");
        }

        #endregion
        #region Events

        /// <summary>
        /// The parameter name hides the PictureService property. The handler only raises
        /// notifications, so the getters query the service again.
        /// </summary>
        private void ProfilePictureChanged(PictureService PictureService)
        {
            Session.RecordTrace("Settings.ProfilePictureChanged");

            RaisePropertyChanged("ProfilePicture");
            RaisePropertyChanged("ShowProfilePicture");
            RaisePropertyChanged("TakePhotoLabel");
            RaisePropertyChanged("HasProfilePicture");
        }

        private void LoggedInUserChanged(DataMessage message)
        {
            Session.RecordTrace("Settings.LoggedInUserChanged");

            RaisePropertyChanged("SignedInUser");
            // The account views and weekly reports depend on sign-in too.
            RaisePropertyChanged("ShowSignIn");
            RaisePropertyChanged("ShowSignedInShort");
            RaisePropertyChanged("ShowSignedInFull");
            RaisePropertyChanged("WeeklyReportsEnabled");
        }

        protected override void OnPremiumChanged(bool IsPremium)
        {
            // Only the lock flag is raised here. The per-row lock states stay as LoadNutrition
            // last built them until the next appearance.
            RaisePropertyChanged("IncludeEntriesLocked");
        }

        protected override void OnDataFileChanged(DataMessage dataMessage)
        {
            Session.RecordTrace("Settings.OnDataFileChanged");

            base.OnDataFileChanged(dataMessage);

            // Only a change to the settings file that came from sync rebinds the page. Other data
            // files and non-sync changes stop here after the base handling.
            if ((dataMessage.File != DataMessage.DataFile.Settings) || (!dataMessage.FromSync))
                return;

            // The page itself is told to Rebind instead of each settings property being raised one
            // by one.
            var page = CurrentPage as SettingsPage;
            page.Rebind();
        }

        public override void ReverseInit(object returnedData)
        {
            // TypeSwitch picks a case by the runtime type of returnedData. The three cases are a
            // one-item tuple from the nutrition picker, a period list from the meal picker, and a
            // ReminderData. SaveChanges after the switch runs whichever case matched.
            new TypeSwitch(returnedData)
                        .Case((Tuple<NutritionPoint> added) =>
                             {
                                 NutritionPoint value = added.Item1;
                                 // The point is added to the stored selection first, and the list
                                 // is then rebuilt from it, so the new row appears.
                                 UserSettings.AddSelectedProperty(value);

                                 LoadNutrition();
                             })
                        .Case((IEnumerable<Period> meals) =>
                             {
                                 // returnedData is cast to List<Period>, so the meal picker has to
                                 // return a List. The periods are sorted before they are stored,
                                 // and an empty choice is replaced by DefaultPeriods, so no empty
                                 // selection is ever kept.
                                 UserSettings.SelectedMeals = UserSettingsUtils.SortPeriods((List<Period>)returnedData);
                                 if (UserSettings.SelectedMeals.Count == 0)
                                     UserSettings.SelectedMeals = UserSettingsUtils.DefaultPeriods;

                                LoadMeals();
                             })
                        .Case((ReminderData reminder) =>
                             {
                                 // The returned reminder is added as it is, with no Contains
                                 // check, unlike the confirm path in ExecuteEditReminderCommand.
                                 UserSettings.Reminders.Add(reminder);

                                 LoadReminders();
                             });

            SaveChanges();
        }

        #endregion
        #region Methods

        private void LoadNutrition()
        {
            // Locking applies only to users who are not premium. For a premium user every row is
            // unlocked. Otherwise a row is locked when IsLockingNutrition returns true for its
            // point.
            bool canLock = !AppStats.IsPremium;
            var commonlist = from param in UserSettings.SelectedProperties
                             select new NutritionParameterModel(param, canLock && UserSettingsUtils.IsLockingNutrition(param));

            NutritionParamsList = new ObservableList<NutritionParameterModel>(commonlist.ToList());
            RaisePropertyChanged("IsNutritionlistEmpty");
        }

        private void LoadMeals()
        {
            var commonlist = from param in UserSettings.SelectedMeals
                              select new MealTimeModel { Period = param };

            MealtimeList = new ObservableList<MealTimeModel>(commonlist.ToList());
        }

        void LoadReminders()
        {
            // Only reminders with Checked set are listed, ordered by Time. Unchecked ones stay in
            // UserSettings but do not appear.
            RemindersList = new ObservableList<ReminderModel>(
                                from r in UserSettings.Reminders
                                where r.Checked
                                orderby r.Time
                                select new ReminderModel(r)
                            );
        }

        void LoadDaysOfWeek()
        {
            var dateTimeFormat = CultureInfo.CurrentUICulture.DateTimeFormat;

            DayOfWeekSource = new ObservableList<SelectableItemModel<DayOfWeek>>();

            for (int i = 0; i < 7; i++)
            {
                // Rotates from the culture's first day of the week. With Monday (1) first, i = 0
                // gives Monday, and i = 6 gives (1 + 6) % 7 = 0, Sunday.
                DayOfWeek day = (DayOfWeek)(((int)dateTimeFormat.FirstDayOfWeek + i) % 7);
                // Finds the date in the current week that falls on day, only to get its localized
                // name. If today is Wednesday (3) and day is Monday (1), it moves -3 + 1 = -2
                // days.
                DateTime firstDayOfWeek = DateTime.Now.Date.AddDays(-(int)DateTime.Now.DayOfWeek + (int)day);

                // The name is formatted with "dddd" under the current culture. Items start
                // unselected, and the selection comes from the DayOfWeek getter.
                DayOfWeekSource.Add(new SelectableItemModel<DayOfWeek>(day, firstDayOfWeek.ToString("dddd"), false));
            }
        }

        private async void ExecuteRemoveNutritionCommand(NutritionParameterModel model)
        {
            Session.RecordEvent("Settings.RemoveNutrition");

            // If the user cancels the confirmation, the method returns before anything changes.
            if (!await DisplayAlert(String.Format(AppResources.Alert_RemoveItem, model.Caption), AppResources.Alert_ItemWillBeRemoved, AppResources.Ok, AppResources.Cancel))
                return;

            NutritionPoint property = model.Item;
            UserSettings.DeleteProperty(property);
            LoadNutrition();

            // If the removed point was the selected total, SelectTotal falls back to another
            // point. For example, removing B from [A, B] while B is the total selects A. It passes
            // false because SaveChanges below already saves.
            if (UserSettings.SelectedNutritionPoint == property)
                SelectTotal(UserSettings.SelectedNutritionPoint, false);

            SaveChanges();
        }

        private void SelectTotal(NutritionPoint property, bool savechanges)
        {
            // A point that is not among the selected properties is replaced by the first selected
            // one, or by None when there are none. None itself passes through unchanged.
            if ((property != NutritionPoint.None) && (!UserSettings.SelectedProperties.Contains(property)))
            {
                if (UserSettings.SelectedProperties.Count > 0)
                    property = UserSettings.SelectedProperties[0];
                else
                    property = NutritionPoint.None;
            }

            UserSettings.SelectedNutritionPoint = property;

            RaisePropertyChanged("SelectedTotal");
            RaisePropertyChanged("ShowTotal");

            if (savechanges)
                SaveChanges();
        }

        void UpdateEnergyUnits()
        {
            // The energy goals are updated first, and then the list is rebuilt and SelectedTotal
            // raised, so the view reads values after the update.
            UserSettings.UpdateEnergyGoals();

            LoadNutrition();

            RaisePropertyChanged("SelectedTotal");

            SaveChanges();
        }

        private void ExecuteEditReminderCommand(ReminderModel model)
        {
            // The dialog opens at the reminder's current time. The handler captures model, so on
            // confirm the new time is written into that same ReminderData. An existing reminder is
            // edited in place, and a new one is added once.
            var pagemodel = new ReminderPageModel(model.Reminder.Time);
            pagemodel.DialogClosing += (dialog, success) => {
                if (success)
                {
                    model.Reminder.Time = pagemodel.ReminderTime;
                    if (!UserSettings.Reminders.Contains(model.Reminder))
                        UserSettings.Reminders.Add(model.Reminder);
                    
                    // The settings are saved before ReminderService.UpdateReminders runs and
                    // before the list is rebuilt. Cancelling the dialog changes nothing.
                    SaveChanges();
                    ReminderService.UpdateReminders();
                    LoadReminders();
                }
            };

            CoreMethods.ShowPopup<ReminderPopup>(this, pagemodel);
        }

        private async void ExecuteRemoveReminderCommand(ReminderModel model)
        {
            Session.RecordEvent("Settings.RemoveReminder");

            if (!await DisplayAlert(String.Format(AppResources.Alert_RemoveItem, model.Caption), AppResources.Alert_ItemWillBeRemoved, AppResources.Ok, AppResources.Cancel))
                return;

            // A reminder that is not in UserSettings is left alone after confirmation. Nothing is
            // saved and the list is not reloaded.
            if (UserSettings.Reminders.Contains(model.Reminder))
            {
                UserSettings.Reminders.Remove(model.Reminder);
                ReminderService.UpdateReminders();
                SaveChanges();
                LoadReminders();
            }

        }

        private async void ExecuteDeleteAccountCommand()
        {
            Session.RecordEvent("Settings.DeleteAccount");

            if (!await DisplayAlert(AppResources.Alert_AreYouSure, AppResources.SignIn_AlertDeleteAccount, AppResources.SignIn_DeleteAccount, AppResources.Cancel))
                return;

            // Runs only after the user confirms. It calls the same SignOut as SignOutCommand, but
            // with true as the first argument.
            LongActionCoordinator.SignOut(true, this, null, null);
        }

        /// <summary>
        /// Every stored change in this class ends here. It saves the user settings, then sends
        /// DataFileChanged for the settings file with false as its last argument.
        /// </summary>
        private void SaveChanges()
        {
            Session.RecordTrace("Settings.SaveChanges");

            Storage.SaveUserSettings();
            DataMessage.Send(DataMessage.Message.DataFileChanged, DataMessage.DataFile.Settings, false);
        }

        void InitializeWeeklyReportSettings()
        {
            UserSettings settings = UserSettings;
            // Default report values are filled in, and the fields they may set are then raised so
            // the view shows them.
            UserSettingsUtils.EnableDefaultReports(settings, AppStats, false);

            RaisePropertyChanged("TimeOfDay");
            RaisePropertyChanged("IncludeSomeoneElse");
            RaisePropertyChanged("EmailAddresses");
        }

        #endregion
    }
}
