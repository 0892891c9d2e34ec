/*
 * Drives the About page and the feedback popups through a TestApp host, the way a user would.
 * Navigation goes through NavigationMessage menu selections. The open popup is the first
 * ContentView in the current page's logical tree whose type name ends in "Popup", and its
 * BindingContext serves as its page model. Taps fire a view's tap recognizer and then advance the
 * app with TestApp.Run. Results are read back from TestApp.Storage (AppStats, UserSettings) and
 * from the OpenedUris and Alerts that FormsPlatform collects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FoodJournal.Controls;
using FoodJournal.Controls.Survey;
using FoodJournal.Framework;
using FoodJournal.Framework.Models;
using FoodJournal.Host;
using FoodJournal.Interfaces;
using FoodJournal.Messages;
using FoodJournal.PageModels;
using FoodJournal.PageModels.Today;
using FoodJournal.Pages.Popup.Survey;
using Xamarin.Forms;
using Xunit;

namespace FoodJournal.Tests
{
    public class AboutFeedbackTests
    {
        /// <summary>
        /// Pre-order walk over the logical tree, recursing through
        /// IElementController.LogicalChildren, so a parent is yielded before its children and
        /// siblings keep their order.
        /// </summary>
        static IEnumerable<Element> All(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));

        /// <summary>
        /// Gives null when no popup is in the tree; the tests use that null to assert that a popup
        /// has closed.
        /// </summary>
        static ContentView Popup(TestApp app) => All(app.CurrentPage).OfType<ContentView>().FirstOrDefault(v => v.GetType().Name.EndsWith("Popup"));

        /// <summary>
        /// Null both when no popup is open and when its BindingContext is not a T.
        /// </summary>
        static T PopupModel<T>(TestApp app) where T : class => Popup(app)?.BindingContext as T;

        /// <summary>
        /// Only the first gesture recognizer is used, and the cast throws InvalidCastException when
        /// it is not a TapGestureRecognizer. The 0.6 run after the tap lets whatever the tap
        /// started proceed before the next assertion.
        /// </summary>
        static void Tap(View view)
        {
            ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view);
            TestApp.Run(0.6);
        }

        /// <summary>
        /// Matches the option's text exactly across the whole current page; First throws when no
        /// option has that text.
        /// </summary>
        static void TapOption(TestApp app, string text) => Tap(All(app.CurrentPage).OfType<SurveyOptionView>().First(v => v.Text == text));

        /// <summary>
        /// Option?.Key skips switches that have no option instead of throwing on them.
        /// </summary>
        static void TapSwitch(TestApp app, string key) => Tap(All(app.CurrentPage).OfType<SurveySwitchView>().First(v => v.Option?.Key == key));

        /// <summary>
        /// Today's page model is created and run for 1 first, so the menu selection has a shell to
        /// navigate from. Index 8 ties this helper to the order of AppNavigation.AllMenuItems.
        /// </summary>
        static AboutPageModel OpenAbout(TestApp app)
        {
            app.PageModel<PhoneMealContainerPageModel>();
            TestApp.Run(1);
            NavigationMessage.Send(NavigationMessage.Message.SelectMenuItem, AppNavigation.AllMenuItems[8]);
            return app.PageModel<AboutPageModel>();
        }

        /// <summary>
        /// Goes to About and back to menu item 0, then waits up to 5 for any popup. The tests that
        /// call it have first set a pending feedback request and then expect that request's popup
        /// on arrival.
        /// </summary>
        static PhoneMealContainerPageModel ReturnToToday(TestApp app)
        {
            OpenAbout(app);
            TestApp.Run(0.6);
            NavigationMessage.Send(NavigationMessage.Message.SelectMenuItem, AppNavigation.AllMenuItems[0]);
            var today = app.PageModel<PhoneMealContainerPageModel>();
            TestApp.RunUntil(() => Popup(app) != null, 5);
            return today;
        }

        [Fact]
        public void AboutSharesShowsTermsOpensPrivacyAndOffersTheSubscription()
        {
            using (var app = new TestApp())
            {
                var about = OpenAbout(app);
                Assert.Null(about.StatusMessage);
                Assert.True(about.IsNotPaid);
                about.ShareCommand.Execute(null);
                // Sharing is checked through the share stub's last message.
                Assert.Equal("http://www.journal-app.example", Plugin.Share.CrossShare.LastMessage.Url);
                about.TermsCommand.Execute(null);
                Assert.IsType<TermsPopup>(Popup(app));
                // The Terms popup is closed through the About model's OkCommand, so the next Null
                // check shows that this command hides it.
                about.OkCommand.Execute(null);
                Assert.Null(Popup(app));
                about.PrivacyCommand.Execute(null);
                Assert.Contains("privacy", FormsPlatform.OpenedUris.Last().ToString());
                about.SubscribeCommand.Execute(null);
                // Subscribing shows its popup only after some app running, so RunUntil polls for
                // it instead of checking at once.
                Assert.True(TestApp.RunUntil(() => Popup(app) is PaidFoodItemNicePopup));
            }
        }

        [Fact]
        public void EmailFallsBackToTheEditorWhenMessagingCannotSend()
        {
            using (var app = new TestApp())
            {
                var about = OpenAbout(app);
                // After SendEmailCommand the open popup is expected to be the editor, and its page
                // model is taken from the popup's BindingContext.
                about.SendEmailCommand.Execute(null);
                var editor = PopupModel<EditorPopupPageModel>(app);
                editor.EditorText = "More fruit please";
                editor.CloseDialogCommand.Execute(null);
                Assert.True(TestApp.RunUntil(() => FormsPlatform.Alerts.LastOrDefault()?.Message == Resources.AppResources.feedback_Thanks));
                // Answering the thanks alert with true is what lets the flow finish; only then is
                // no popup left.
                FormsPlatform.Alerts.Last().SetResult(true);
                Assert.Null(Popup(app));
            }
        }

        [Fact]
        public void TheRatingPopupRecordsTheChosenStars()
        {
            using (var app = new TestApp())
            {
                var about = OpenAbout(app);
                about.RateCommand.Execute(null);
                var rate = PopupModel<RatePageModel>(app);
                // Closing before any star is chosen leaves the same RatePageModel open, which
                // Assert.Same confirms.
                rate.CloseDialogCommand.Execute(null);
                Assert.Same(rate, PopupModel<RatePageModel>(app));
                // The stars are the popup's images that have a gesture recognizer, in tree order,
                // so stars[3] is the fourth star and gives a rating of 4.
                var stars = All(Popup(app)).OfType<Image>().Where(i => i.GestureRecognizers.Count > 0).ToList();
                Tap(stars[3]);
                Assert.Equal(4, rate.Rating);
                rate.CloseDialogCommand.Execute(null);
                Assert.Null(Popup(app));
                // Single also asserts that exactly one feedback record was written.
                var recorded = TestApp.Storage.AppStats.Feedback.Single();
                Assert.Equal((FeedbackRequestType.Rate, 4), (recorded.Type, recorded.Rating));
            }
        }

        [Fact]
        public void TodayAsksForTheNextFeedbackAndTheSurveyAnswerIsRecordedAndActedOn()
        {
            using (var app = new TestApp())
            {
                app.PageModel<PhoneMealContainerPageModel>();
                TestApp.Run(1);
                // Set after Today has loaded and run, so the request only shows when ReturnToToday
                // brings Today back.
                TestApp.Storage.AppStats.CurrentFeedbackRequest = 1;
                ReturnToToday(app);
                // ElementAt(1) taps the second star. With that rating of 2, closing the rate popup
                // leads on to the survey.
                Tap(All(Popup(app)).OfType<Image>().Where(i => i.GestureRecognizers.Count > 0).ElementAt(1));
                PopupModel<RatePageModel>(app).CloseDialogCommand.Execute(null);
                Assert.True(TestApp.RunUntil(() => Popup(app) is SurveyPopup));
                TapOption(app, "Nothing / I don't know");
                // The switch keyed "Nothing.Stop" appears only after the option above is tapped;
                // the expected result is a StopFeedback action and feedback disabled for more than
                // two months from now.
                TapSwitch(app, "Nothing.Stop");
                PopupModel<SurveyPageModel>(app).CloseDialogCommand.Execute(null);
                TestApp.Run(0.5);
                Assert.Null(Popup(app));
                var recorded = TestApp.Storage.AppStats.Feedback.Last();
                Assert.Equal(FeedbackRequestType.Survey, recorded.Type);
                Assert.Contains(SurveyAction.StopFeedback, recorded.SurveyResponse.Actions);
                Assert.True(TestApp.Storage.UserSettings.FeedbackDisabledTillUTC > DateTime.UtcNow.AddMonths(2));
            }
        }

        [Fact]
        public void SurveyAnswersTakeTheirActions()
        {
            using (var app = new TestApp())
            {
                var today = app.PageModel<PhoneMealContainerPageModel>();
                TestApp.Run(1);
                var surveys = IOCContainer.Resolve<ISurveyService>();
                SurveyResponse answer = null;
                // Opens the standard survey on Today with a callback that stores the response,
                // then taps the options in order, each one leading to the next level of questions.
                void Answer(params string[] path)
                {
                    surveys.ShowStandardSurvey(today, StandardSurvey.Survey, r => answer = r);
                    TestApp.Run(0.6);
                    foreach (var option in path) TapOption(app, option);
                }

                Answer("Subscriptions / locked features", "It’s too expensive", "I would like a discount");
                PopupModel<SurveyPageModel>(app).CloseDialogCommand.Execute(null);
                Assert.True(TestApp.RunUntil(() => Popup(app) is PaidFoodItemNicePopup));
                // This answer path is expected to show the paid popup with discount level 3.
                // HideDialog then closes that popup before the next survey opens.
                Assert.Equal(3, TestApp.Storage.AppStats.CurrentDiscount);
                FoodJournal.Helpers.ModalHelper.HideDialog();

                Answer("Subscriptions / locked features", "It’s too expensive", "I would prefer to see advertisements instead");
                PopupModel<SurveyPageModel>(app).CloseDialogCommand.Execute(null);
                Assert.True(TestApp.Storage.UserSettings.AdsOnlyMode);
                // The ads answer takes effect when the survey closes, switching on ads-only mode
                // and banner level 2.
                Assert.Equal(2, TestApp.Storage.AppStats.CurrentBannerLevel);

                Answer("There's a bug", "Incorrect / hard to understand translation");
                TapSwitch(app, "Bug.Translations.HelpTranslating");
                PopupModel<SurveyPageModel>(app).CloseDialogCommand.Execute(null);
                TestApp.Run(0.3);
                Assert.Contains(SurveyAction.HelpWithTranslation, answer.Actions);
                // Ticking the translation-help switch adds HelpWithTranslation to the response and
                // opens the editor popup after the survey closes.
                Assert.IsType<EditorPopup>(Popup(app));
            }
        }

        [Fact]
        public void TickingContactAddsTheEmailField()
        {
            using (var app = new TestApp())
            {
                var today = app.PageModel<PhoneMealContainerPageModel>();
                TestApp.Run(1);
                SurveyResponse answer = null;
                IOCContainer.Resolve<ISurveyService>().ShowStandardSurvey(today, StandardSurvey.Survey, r => answer = r);
                TestApp.Run(0.6);
                TapOption(app, "Subscriptions / locked features");
                TapOption(app, "Something else");
                var view = All(app.CurrentPage).OfType<SurveyView>().Single();
                // DesiredState.Contents lists the views the survey view wants to show; before
                // Contact is ticked it holds no e-mail field.
                Assert.DoesNotContain(view.DesiredState.Contents, v => v is SurveyEmailView);
                var contact = All(view).OfType<SurveySwitchView>().Single(v => v.Option?.Key == "Contact");
                // The Contact switch sits inside a wrapper, so its Parent, not the switch itself,
                // is what appears among the contents.
                Assert.Contains(contact.Parent, view.DesiredState.Contents);
                TapSwitch(app, "Contact");
                Assert.Contains(view.DesiredState.Contents, v => v is SurveyEmailView);
                // The e-mail is set on the survey page model's EmailModel rather than typed into
                // the view, and it comes back as the response's ContactEmail.
                PopupModel<SurveyPageModel>(app).EmailModel.Email = "me@mail.example";
                PopupModel<SurveyPageModel>(app).CloseDialogCommand.Execute(null);
                Assert.True(TestApp.RunUntil(() => answer != null));
                Assert.Contains(SurveyAction.Contact, answer.Actions);
                Assert.Equal("me@mail.example", answer.ContactEmail);
                view.Survey = null;
            }
        }

        [Fact]
        public void AStoreReviewRequestOpensTheRatingPage()
        {
            using (var app = new TestApp())
            {
                app.PageModel<PhoneMealContainerPageModel>();
                TestApp.Run(1);
                var stats = TestApp.Storage.AppStats;
                // Seeds one 5-star Rate record dated the day before today (days since install
                // minus one), then points the pending request at 3. The popup that ReturnToToday
                // brings up is expected to be the review request.
                stats.Feedback = new List<UserFeedback> { new UserFeedback { Type = FeedbackRequestType.Rate, Rating = 5, DaySinceInstall = stats.GetDaysSinceInstall - 1 } };
                stats.CurrentFeedbackRequest = 3;
                ReturnToToday(app);
                PopupModel<ReviewPageModel>(app).OkCommand.Execute(null);
                Assert.Null(Popup(app));
                // OK opens a URI ending in "/rate" and records a StoreReview feedback entry.
                Assert.EndsWith("/rate", FormsPlatform.OpenedUris.Last().ToString());
                Assert.Equal(FeedbackRequestType.StoreReview, stats.Feedback.Last().Type);
            }
        }
    }
}
