/*
 * Drives the first onboarding screen. GetStartedCommand steps View from 0 up to 2, and the view
 * shows the goal list built by MakeGoalCollection. Each goal carries an ordered list of onboarding
 * pages. Choosing a goal, skipping after confirmation, or signing in all end in
 * ExecuteOpenIndividualStepsCommand, which pushes OnboardingSettingsPageModel with the goal and
 * start index 0. The sign-in values are read live from AppStats and re-announced when the
 * LoggedInUserChanged message arrives, and the Profile step is removed in the background when the
 * device cannot take pictures.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

using FoodJournal.Extensions;
using FoodJournal.Messages;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.Models;
using FoodJournal.Pages;
using FoodJournal.Pages.Onboarding;
using FoodJournal.Resources;

using Xamarin.Forms;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework;
using System.Runtime.CompilerServices;

namespace FoodJournal.PageModels
{
    public class WelcomePageModel : FoodJournal.PageModels.Base.BasePageModel
    {
        #region Properties
        public ObservableCollection<SelectableItemModel<OnboardingGoal>> Goals
        {
            get { return _Goals; }
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check: the
                // same instance is ignored and any new instance is announced.
                if (Object.Equals(_Goals, value)) return;

                _Goals = value;
                RaisePropertyChanged(nameof(Goals));
            }
        }
        ObservableCollection<SelectableItemModel<OnboardingGoal>> _Goals;

        /// <summary>
        /// The value is kept between 0 and 2 by GetStartedCommand. Announcing GetStartedCommand as
        /// well makes the binding fetch a fresh SafeCommand.
        /// </summary>
        public int View
        {
            get { return _View; }
            set
            {
                if (_View == value) return;
                _View = value;
                RaisePropertyChanged(nameof(GetStartedCommand));
                RaisePropertyChanged(nameof(View));
            }
        }
        int _View = 0;

        /// <summary>
        /// Formats the app title into the welcome template.
        /// </summary>
        public string Welcome { get { return string.Format(AppResources.Welcome_Welcome, AppResources.AppTitle); } }

        public ICommand GetStartedCommand => new SafeCommand(() =>
        {
            Session.RecordEvent("Welcome.GetStarted");
            // Once View reaches 2, further taps only record the event.
            if (View < 2) View++;
        });

        /// <summary>
        /// The three values are computed on each read: SignedInUser comes from
        /// AppStats.LoggedInEmail, IsSignedIn means it is nonempty, and ShowSignIn is the opposite.
        /// Nothing stores them, so LoggedInUserChanged announces all three.
        /// </summary>
        public Boolean ShowSignIn => !IsSignedIn;
        public bool IsSignedIn => !string.IsNullOrEmpty(this.SignedInUser);
        public string SignedInUser => AppStats.LoggedInEmail;

        public ICommand SignInCommand => new SafeCommand(ExecuteSignInCommand);
        public ICommand SkipCommand => new SafeCommand(ExecuteSkipCommand);

        /// <summary>
        /// The handler receives the tapped goal as the command parameter.
        /// </summary>
        public ICommand OpenIndividualStepsCommand => new SafeCommand<OnboardingGoalModel>(ExecuteOpenIndividualStepsCommand);

        public object OnDeviceDebug
        {
            get { return _OnDeviceDebug; }
            private set
            {
                if (Object.Equals(_OnDeviceDebug, value)) return;

                _OnDeviceDebug = value;
                RaisePropertyChanged(nameof(OnDeviceDebug));
            }
        }
        object _OnDeviceDebug;
        #endregion

        #region Initialization
        public WelcomePageModel()
        {
           this.Goals = MakeGoalCollection();
        }
        #endregion

        protected override void Subscribe()
        {
            base.Subscribe();
            DataMessage.Subscribe(this, DataMessage.Message.LoggedInUserChanged, LoggedInUserChanged); // triggers UI updates even if we're displayed
        }
        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            DataMessage.Unsubscribe(this, DataMessage.Message.LoggedInUserChanged);
        }
        void LoggedInUserChanged(DataMessage message)
        {
            Session.RecordTrace("Welcome.LoggedInUserChanged");
            RaisePropertyChanged(nameof(ShowSignIn));
            RaisePropertyChanged(nameof(IsSignedIn));
            RaisePropertyChanged(nameof(SignedInUser));  
        }
        
        /// <summary>
        /// Builds four goals with their own page sequences. Each one ends with Reminders, Profile
        /// and Summary, and each Reminders page runs ReminderService.UpdateReminders before moving
        /// to the next screen.
        /// </summary>
        public static ObservableCollection<SelectableItemModel<OnboardingGoal>> MakeGoalCollection()
        {
            var collection = new ObservableCollection<SelectableItemModel<OnboardingGoal>> { 
                new OnboardingGoalModel(OnboardingGoal.LoseMaintainOrGainWeight)
                {
                    Pages = new List<OnboardingPageModel>
                    {
                        new OnboardingPageModel(AppResources.Onboarding_WeightGoal, typeof(WeightGoal)),
                        new OnboardingPageModel(AppResources.Onboarding_AboutYou, typeof(AboutYou)),
                        new OnboardingPageModel(AppResources.Reminders, typeof(Reminders)) { BeforeNextScreen = () => FoodJournal.BL.UserInteraction.ReminderService.UpdateReminders()  },
                        new OnboardingPageModel(AppResources.Profile, typeof(Profile)),
                        new OnboardingPageModel(AppResources.Onboarding_GoalSummary, typeof(Summary))
                    }
                },
                new OnboardingGoalModel(OnboardingGoal.TrackSpecificNutritionGoals)
                {
                    Pages = new List<OnboardingPageModel>
                    {
                        new OnboardingPageModel(AppResources.Nutrition, typeof(Nutrition)),
                        new OnboardingPageModel(AppResources.Reminders, typeof(Reminders)) { BeforeNextScreen = () => FoodJournal.BL.UserInteraction.ReminderService.UpdateReminders() },
                        new OnboardingPageModel(AppResources.Profile, typeof(Profile)),
                        new OnboardingPageModel(AppResources.Onboarding_GoalSummary, typeof(Summary))
                    }
                },
                new OnboardingGoalModel(OnboardingGoal.JustCurious)
                {
                    Pages = new List<OnboardingPageModel>
                    {
                        new OnboardingPageModel(AppResources.Reminders, typeof(Reminders)) { BeforeNextScreen = () => FoodJournal.BL.UserInteraction.ReminderService.UpdateReminders() },
                        new OnboardingPageModel(AppResources.Profile, typeof(Profile)),
                        new OnboardingPageModel(AppResources.Onboarding_GoalSummary, typeof(Summary))
                    }
                },
                new OnboardingGoalModel(OnboardingGoal.Other)
                {
                    Pages = new List<OnboardingPageModel>
                    {
                        new OnboardingPageModel(AppResources.Onboarding_OtherGoal, typeof(OtherGoal)),
                        new OnboardingPageModel(AppResources.Reminders, typeof(Reminders)) { BeforeNextScreen = () => FoodJournal.BL.UserInteraction.ReminderService.UpdateReminders() },
                        new OnboardingPageModel(AppResources.Profile, typeof(Profile)),
                        new OnboardingPageModel(AppResources.Onboarding_GoalSummary, typeof(Summary))
                    }
                },
            };
            // Returns without waiting. The collection goes back to the caller with its Profile
            // pages still present until the background check finishes.
            RemoveProfileStepIfNotSupported(collection);
            return collection;
        }

        static async void RemoveProfileStepIfNotSupported(ObservableCollection<SelectableItemModel<OnboardingGoal>> collection)
        {
            await Task.Delay(250); // Need to wait until the app is live...

            // The camera service is resolved from the container and initialized before it is asked
            // about picture support.
            ICameraService camera = IOCContainer.Resolve<ICameraService>();
            await camera.Init();
            if (!camera.DeviceSupportsTakingPictures())
            {
                // Every item added above is an OnboardingGoalModel, so the cast in this loop
                // holds. Each goal drops every page whose control type is Profile.
                foreach (OnboardingGoalModel goal in collection) // Remove the profile page since we don't support it
                    goal.Pages.RemoveAll(x => x.ControlType == typeof(Profile));
            }
        }

        void ExecuteOpenIndividualStepsCommand(OnboardingGoalModel selectedGoal)
        {
            Session.RecordEvent("Welcome.OpenIndividualSteps");
            // The tuple pairs the goal with 0, the index of the first page in its sequence.
            SafePushPageModel<OnboardingSettingsPageModel>(new Tuple<OnboardingGoalModel,int>( selectedGoal, 0));
        }
        async void ExecuteSkipCommand()
        {
            Session.RecordEvent("Welcome.Skip");
            // Only OK builds the Skip goal, which has just a Reminders page. Cancel does nothing.
            if (await DisplayAlert(AppResources.Alert_AreYouSure, AppResources.Alert_ChooseGoal, AppResources.Ok, AppResources.Cancel))
            {
                OnboardingGoalModel selectedGoal = new OnboardingGoalModel(OnboardingGoal.Skip)
                {
                    Pages = new List<OnboardingPageModel>
                    {
                        new OnboardingPageModel(AppResources.Reminders, typeof(Reminders)) { BeforeNextScreen = () => FoodJournal.BL.UserInteraction.ReminderService.UpdateReminders() },
                    }
                };

                ExecuteOpenIndividualStepsCommand(selectedGoal);
            }
        }
        /// <summary>
        /// The session service is resolved once because the static method has no instance Session,
        /// and both lambdas capture it. The SignIn page requests a login PIN and the SignInPin page
        /// validates it. Each passes the page and the success and failure callbacks on to
        /// LongActionCoordinator, which decides when to proceed.
        /// </summary>
        public static OnboardingGoalModel MakeSignInGoal()
        {
            var session = IOCContainer.Resolve<ISessionService>();
            return new OnboardingGoalModel(OnboardingGoal.SignIn)
            {
                Pages = new List<OnboardingPageModel>
                {
                    new OnboardingPageModel(AppResources.SignIn, typeof(SignIn)) { BeforeNextScreenAsync = (page, onSuccess, onFailure) =>
                    {
                        session.RecordEvent("Onboarding.RequestLoginPin");
                        Services.LongActionCoordinator.RequestLoginPin(page, onSuccess, onFailure);
                    }},
                    new OnboardingPageModel(AppResources.PinCode, typeof(SignInPin)) { BeforeNextScreenAsync = (page, onSuccess, onFailure) => 
                    {
                        session.RecordEvent("Onboarding.ValidatePin");
                        Services.LongActionCoordinator.ValidateLoginPin(page, onSuccess, onFailure);
                    }},
                }
            };
        }
        /// <summary>
        /// The method is marked async but awaits nothing, so it runs synchronously and opens the
        /// two-page sign-in sequence.
        /// </summary>
        async void ExecuteSignInCommand()
        {
            Session.RecordMilestoneEvent("Welcome.SignIn");
            ExecuteOpenIndividualStepsCommand(MakeSignInGoal());
        }
    }
}
