/*
 * Photo categories, and the three sizes that ICameraService.TakePicture accepts: Thumbnail,
 * Preview and Large.
 */
namespace FoodJournal.Framework.Enums
{
	public enum PhotoClass
	{
		Profile = 0,
		Entry = 1,
		tempsize = 2,
		Nutrition = 3,
		Meal = 4,
        Recipe = 5,
        Instructions = 6,
        Vision = 7,
        Speech = 8,
    }

    public enum PhotoSize
	{
		Thumbnail = 0,
		Preview = 1,
		Large = 2
	}
}
