/*
 * Folder paths for data, pictures, thumbnails, cache and the food database.
 */
namespace FoodJournal.Framework.Interfaces
{
	public interface ISystemPath
	{
		string GetDataFolder();
		string GetPictureFolder();
		string GetThumbnailFolder();
		string GetCacheFolder();
		string GetFoodDBFolder();
	}
}
