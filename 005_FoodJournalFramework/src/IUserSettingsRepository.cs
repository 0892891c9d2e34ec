/*
 * Async access to UserSettings: fetch the settings and save them, with no argument passed.
 */
using System.Threading.Tasks;

using FoodJournal.Framework.Models;

namespace FoodJournal.Framework
{
	public interface IUserSettingsRepository
	{
		Task<UserSettings> GetUserSettings();

		Task SaveUserSettings();
	}
}
