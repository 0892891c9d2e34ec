using System;
using FoodJournal.BL.UserInteraction;
using FoodJournal.Controls;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Models;
using FoodJournal.Helpers;
using FoodJournal.Interfaces;
using FoodJournal.PageModels.Base;
using FreshMvvm;
using Xamarin.Forms;

namespace FoodJournal.Extensions
{
    /// <summary>
    /// Popups over the current page, the next feedback prompt, and small conversions used by the
    /// pages.
    /// </summary>
    public static class PageModelExtensions
    {
        /// <summary>
        /// Shows a TView bound to popupModel over the container's page, in the given grid or else
        /// the page's own grid (the detail root of the menu container when the page has none). The
        /// popup model gets the caller's CoreMethods, so it can close itself and show alerts.
        /// </summary>
        public static void ShowPopup<TView>(this IPageModelCoreMethods coreMethods, BasePageModel container, BasePageModel popupModel, Grid grid = null) where TView : ContentView, new()
        {
            var view = new TView();
            if (popupModel != null)
            {
                popupModel.CoreMethods = coreMethods;
                view.BindingContext = popupModel;
            }
            var page = container.CurrentPage as ContentPage;
            ModalHelper.ShowDialogFor(page, view, grid ?? (page?.Content as Grid) ?? (Application.Current.MainPage as MasterDetailNavigationContainer)?.PopupGrid);
        }

        public static void ClosePopup(this IPageModelCoreMethods coreMethods)
        {
            ModalHelper.HideDialog();
        }

        /// <summary>
        /// Shows what the feedback service asks for next: the rating popup, the feedback survey, the
        /// store review prompt or the payment popup. Each answer is recorded, and the follow-up it
        /// leads to is shown after the answered popup has closed.
        /// </summary>
        public static void ShowNextFeedbackUI(this BasePageModel page)
        {
            ShowFeedbackUI(page, new FeedbackService().GetNextRequest().Type);
        }

        static void ShowFeedbackUI(BasePageModel page, FeedbackRequestType type)
        {
            if (type == FeedbackRequestType.Premium)
            {
                new FeedbackService().RecordResponse(type, null);
                PaymentPopup.ShowPaymentPopup(page, "Feedback");
            }
            if (type == FeedbackRequestType.StoreReview)
            {
                var review = new PageModels.ReviewPageModel();
                review.DialogClosing += (sender, ok) =>
                {
                    new FeedbackService().RecordResponse(type, null);
                    var rating = IOCContainer.Resolve<IRatingService>();
                    if (ok && rating.HasNativeRatingPrompt) rating.ShowNativeRatingPrompt();
                    else if (ok) rating.NavigateToRatingPage();
                };
                page.CoreMethods.ShowPopup<ReviewPopup>(page, review);
            }
            if (type == FeedbackRequestType.Rate || type == FeedbackRequestType.Survey || type == FeedbackRequestType.Describe)
            {
                IOCContainer.Resolve<ISurveyService>().ShowStandardSurvey(page, type == FeedbackRequestType.Rate ? StandardSurvey.Rating : StandardSurvey.Survey,
                    response => Device.BeginInvokeOnMainThread(() => ShowFeedbackUI(page, new FeedbackService().RecordResponse(type, response).Type)));
            }
        }

        public static ImageSource GetOne(this string filename)
        {
            return ImageFileExtension.GetOne(filename);
        }

        /// <summary>
        /// The short date of the current culture, e.g. 3/14/2019.
        /// </summary>
        public static string ToDateUIString(this DateTime date)
        {
            return date.ToString("d");
        }

        /// <summary>
        /// A date stored in UTC, whose kind may have been lost in storage, as local time.
        /// </summary>
        public static DateTime ConfirmUTCToLocalTime(this DateTime date)
        {
            return date.Kind == DateTimeKind.Local ? date : DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime();
        }

        /// <summary>
        /// The menu button is needed where the menu is not always shown beside the detail.
        /// </summary>
        public static bool ShouldShowToolbarButton(this Page page)
        {
            return page is MasterDetailPage masterDetail && masterDetail.MasterBehavior != MasterBehavior.Split;
        }
    }
}
