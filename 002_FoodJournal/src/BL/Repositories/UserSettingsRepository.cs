/*
 * Hands out the user settings held by local storage through tasks run on the thread pool. Saving
 * takes no argument, so storage persists the settings it currently holds.
 */
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Models;
using System.Threading.Tasks;

namespace FoodJournal.BL.Repositories {
    public class UserSettingsRepository : IUserSettingsRepository {

        private ILocalStorage localStorage;
        private ISessionService session;

        public UserSettingsRepository(ILocalStorage localStorage, ISessionService session) {
            this.localStorage = localStorage;
            this.session = session;
        }

        /// <summary>
        /// Reads storage on each call; nothing is cached here.
        /// </summary>
        public Task<UserSettings> GetUserSettings() {
            return Task.Run(() => {
                return localStorage.UserSettings;
            });
        }

        public Task SaveUserSettings() {
            return Task.Run(() => {
                localStorage.SaveUserSettings();
            });
        }
    }
}
