/*
 * Camera contract: initialise, check device support, request permissions, and take a picture into
 * a named file at a chosen PhotoSize.
 */
using System.Threading.Tasks;

using FoodJournal.Framework.Enums;

namespace FoodJournal.Framework.Interfaces
{
	public interface ICameraService
	{
		Task<bool> Init();

		bool DeviceSupportsTakingPictures();

		Task<bool> RequestCameraPermissions(bool forAR);

		Task<bool> TakePicture(string Filename, bool UseFrontCamera, PhotoSize Size);

	}
}
