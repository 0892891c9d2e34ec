/*
 * Takes photos through the media and permissions plugins. Init initializes the media plugin and
 * caches success, and DeviceSupportsTakingPictures relies on that cache without calling Init.
 * RequestCameraPermissions checks the camera permission (only for AR) and the storage permission,
 * asking the user when either is not yet granted. TakePicture captures a full-size photo to a
 * temporary file, resizes it into the picture folder under the given name, and deletes the
 * temporary file, with session traces before and after.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using FoodJournal.Framework;
using FoodJournal.Framework.Enums;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Logging;
using FoodJournal.Framework.Utils;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using FoodJournal.BL.Pictures;

namespace FoodJournal.Services
{
	public class CameraService : ICameraService
	{
		public CameraService(ISessionService session)
		{
			this.session = session;
		}


		/// <summary>
		/// This is resolved when the type is first initialized, so ISystemPath must be registered
		/// in IOCContainer before CameraService is first used.
		/// </summary>
		private static string pictureFolder = IOCContainer.Resolve<ISystemPath>().GetPictureFolder();


		/// <summary>
		/// Stays false after a failed Init, so the next call tries again; once true it is never
		/// reset.
		/// </summary>
		private bool Initialized;

		private ISessionService session;

		/// <summary>
		/// Static, so it is shared by every instance: a second permission request made while one is
		/// still running returns false at once instead of waiting.
		/// </summary>
		private static bool InHere = false;

		public async Task<bool> Init()
		{
			try
			{
				if (Initialized == false)
					Initialized = await Plugin.Media.CrossMedia.Current.Initialize();

				return Initialized;

			}
			catch (NullReferenceException e)
			{
				Logger.Warning(e, "Init");
				return false;

			}
			catch (TypeInitializationException e)
			{
				Logger.Warning(e, "Init");
				return false;
			}
		}


		public bool DeviceSupportsTakingPictures()
		{
			// Returns false until Init has succeeded at least once.
			if (Initialized == false)
				return false;

			return Plugin.Media.CrossMedia.Current.IsCameraAvailable && Plugin.Media.CrossMedia.Current.IsTakePhotoSupported;
		}

		/// <summary>
		/// Returns true if permissions are granted
		/// </summary>
		public async Task<bool> RequestCameraPermissions(bool forAR)
		{
			if (CameraService.InHere == true)
				return false;

			CameraService.InHere = true;

			try
			{
				bool initialized = await this.Init();
				if (initialized == false)
					return false;


				//First ensure we've got camera permission for the AR
				if (forAR == true)
				{
					PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
					if (status != PermissionStatus.Granted)
					{
						var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
						status = results[Permission.Camera];
					}

					// For the camera, Restricted counts as success alongside Granted, while
					// storage below must be exactly Granted.
					if (status != PermissionStatus.Granted && status != PermissionStatus.Restricted)
						return false;
				}

				//then ensure we've got access to the photo album, used for placing default image
				var statusStorage = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
				if (statusStorage != PermissionStatus.Granted)
				{
					var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
					statusStorage = results[Permission.Storage];
				}

				return (statusStorage == PermissionStatus.Granted);
			}
			finally
			{
				// This runs on every exit, including the early returns and exceptions, so the
				// guard cannot stay set.
				CameraService.InHere = false;
			}
		}



		/// <summary>
		/// Creates a new .jpg in the picture folder if successful
		/// caller should precheck DeviceSupportsTakingPictures()
		/// Assumes caller checked for camera permissions in advance
		/// </summary>
		/// <param name="Filename">.jpg only, no path</param>

		public async Task<bool> TakePicture(string Filename, bool UseFrontCamera, FoodJournal.Framework.Enums.PhotoSize Size)
		{
			session.RecordTrace("CameraService.TakePicture");

			bool initialized = await this.Init();
			if (initialized == false)
				return false;

			// The photo is always captured at full size with cropping allowed, and the requested
			// Size is applied later by the resize. The temporary name is fixed.
			MediaFile file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
			{
				PhotoSize = Plugin.Media.Abstractions.PhotoSize.Full,
				Directory = "Pictures",
				AllowCropping = true,
				DefaultCamera = UseFrontCamera ? CameraDevice.Front : CameraDevice.Rear,
				SaveToAlbum = false,
				Name = "tempfile",
			});

			//FJ 8535 user cancelled out of the photo taker
			if (file == null)
			{
				return false;
			}


			string photopath = file.Path;

			string photoFilename = Path.Combine(pictureFolder, Filename);
			// Any earlier picture under this name is removed first, so a failed resize leaves no
			// old picture behind under it.
			if (File.Exists(photoFilename))
				File.Delete(photoFilename);

			IImageTools resizer = IOCContainer.Resolve<IImageTools>();
			// Size.ToPixels() gives the target size. The resizer's result becomes the method's
			// return value.
			var ret = await resizer.ResizeImage(photopath, (float)Size.ToPixels(), photoFilename, PictureService.ImageCompression);

			//Deleting the pic in the device
			if (File.Exists(photopath))
				File.Delete(photopath);

			session.RecordTrace("CameraService.TakePicture D");

			return ret;
		}






	}





}
