/*
 * Exposes the app statistics held by local storage asynchronously. The stats are read once on a
 * pool thread and that object is kept for later calls. Saving takes no argument, so storage
 * persists whatever stats it currently holds.
 */
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Models;
using System.Threading.Tasks;

namespace FoodJournal.BL.Repositories {
    public class AppStatsRepository : IAppStatsRepository {
        private ILocalStorage localStorage;
        private ISessionService session;
        /// <summary>
        /// Null until the first GetAppStats completes; afterwards every call returns this same
        /// instance without touching storage.
        /// </summary>
        private AppStats appStats;

        public AppStatsRepository(ILocalStorage localStorage, ISessionService session) {
            this.localStorage = localStorage;
            this.session = session;
        }

        public async Task<AppStats> GetAppStats() {
            if (appStats == null) {
                appStats = await Task.Run(() => {
                    return localStorage.AppStats;
                });
            }
            return appStats;
        }

        public Task SaveAppStats() {
            return Task.Run(() => {
                localStorage.SaveAppStats();
            });
        }
    }
}
