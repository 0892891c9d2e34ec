/*
 * Shows one photo and lets the user retake or delete it. Init copies the file name, identifier and
 * photo class from a PhotoPageMessage. A retaken photo replaces Filename and refreshes Image. Done
 * and Delete both pop back with a new PhotoPageMessage that carries the current values; the final
 * flag is true only for a confirmed delete.
 */
using System;
using System.Windows.Input;
using FoodJournal.BL.Pictures;
using FoodJournal.Framework.Enums;
using FoodJournal.Models;
using FoodJournal.MvvmHelpers;
using FoodJournal.PageModels.Base;
using FoodJournal.Resources;
using Xamarin.Forms;

namespace FoodJournal.PageModels.Photos
{
    public class PhotoPageModel : BasePageModel
    {
        #region fields
        public string Filename;
        public string Identifier;
        public PhotoClass PhotoClass;
        #endregion

        #region properties
        /// <summary>
        /// The picture is looked up again at preview size on each read, so raising Image after
        /// Filename changes shows the new photo.
        /// </summary>
        public ImageSource Image => PictureService.Picture(Filename, PhotoSize.Preview);
        #endregion

        public ICommand TakePhotoCommand => new SafeCommand(delegate
        {
            Session.RecordEvent("Photo.TakePhoto", Filename);
            // PictureService receives the permission-request handler and OnPhotoTaken as
            // callbacks.
            PictureService.TakePhoto(Identifier, PhotoClass, RequestPermissionsFromSetting, OnPhotoTaken);
        });

        public ICommand DeleteCommand => new SafeCommand(ExecuteDeleteCommand);

        public override void Init(object initData)
        {
            // The cast throws unless initData is a PhotoPageMessage.
            var param = (PhotoPageMessage)initData;

            Filename = param.Filename;
            Identifier = param.Identifier;
            PhotoClass = param.PhotoClass;
        }

        #region methods
        public void ExecuteDoneCommand()
        {
            SafePopPageModel(new PhotoPageMessage(Filename, Identifier, PhotoClass, false), true, true);
        }

        void OnPhotoTaken(string name)
        {
            Filename = name;
            RaisePropertyChanged(nameof(Image));
        }

        async void ExecuteDeleteCommand()
        {
            Session.RecordEvent("Photo.Delete");

            var result = await DisplayAlert(
                AppResources.Alert_AreYouSure,
                AppResources.Alert_ItemWillBeDeletedPermanently,
                AppResources.Ok,
                AppResources.Cancel);

            // Cancelling the confirmation leaves the page open with nothing changed.
            if (!result)
                return;

            SafePopPageModel(new PhotoPageMessage(Filename, Identifier, PhotoClass, true), true, true);
        }
        #endregion
    }
}
