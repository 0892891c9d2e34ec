/*
 * Runs a work delegate in the background and shows a progress popup for it only when the work has
 * not finished within half a second. The popup model receives CleanUp at construction and the
 * stored Work delegate on Error, and Complete and Error only forward to it.
 */
using System;
using FoodJournal.Controls;
using FoodJournal.PageModels.Base;
using FoodJournal.PageModels;
using FoodJournal.Extensions;
using System.Threading.Tasks;
using Xamarin.Forms;
using FoodJournal.Helpers;

namespace FoodJournal.Services
{
    public class LongRunningAction
    {
        /// <summary>
        /// Set by RunWithRetry and passed to the popup model by Error.
        /// </summary>
        public Action Work;

        private BasePageModel containerPage;
        private LongRunningActionPopupPageModel popupPage;
        public LongRunningAction(string Source, BasePageModel page, string Title)
        {
            this.containerPage = page;
            this.popupPage = new LongRunningActionPopupPageModel(Source, Title, CleanUp);
        }

        public void Complete(Action DismissAction)
        {
            popupPage.Complete(null, DismissAction);
        }
        public void Complete(string SuccessMessage, Action DismissAction)
        {
            popupPage.Complete(SuccessMessage, DismissAction);
        }

        public void Error(bool CancelAllowed, string ErrorMessage, Action DismissAction)
        {
            popupPage.Error(CancelAllowed, ErrorMessage, Work, DismissAction);
        }

        private void CleanUp()
        {
            Work = null;
            containerPage = null;
            popupPage = null;
        }

        public async void RunWithRetry(Action Work)
        {
            this.Work = Work;
            Task.Run(Work);

            // After 500 ms the popup is shown unless its model already reports Dismissed; if
            // CleanUp has cleared the fields by then, the null checks skip showing it.
            await Task.Delay(500);

            if (popupPage?.CurrentState == LongRunningActionPopupPageModel.State.Dismissed)
            {
                return; // early exit
            }

            containerPage?.CoreMethods.ShowPopup<LongRunningActionPopup>(containerPage, popupPage);
        }
    }
}
