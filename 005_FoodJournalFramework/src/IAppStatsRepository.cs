/*
 * Async access to AppStats: fetch the stats and save them, with no argument passed.
 */
using System.Threading.Tasks;

using FoodJournal.Framework.Models;

namespace FoodJournal.Framework
{
	public interface IAppStatsRepository
	{
		Task<AppStats> GetAppStats();

		Task SaveAppStats();
	}
}
