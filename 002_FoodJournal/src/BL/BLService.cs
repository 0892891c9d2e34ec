/*
 * Gives business-logic classes static shortcuts to services and stored data, each resolved from
 * IOCContainer. Every property access resolves again, and UserSettings and AppStats go through
 * Storage, so they read whatever the current storage instance holds.
 */
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Models;

namespace FoodJournal.BL
{
    public class BLService
    {
        public static bool IsMockMode;
        protected static ISessionService Session => IOCContainer.Resolve<ISessionService>();
        protected static ILocalStorage Storage => IOCContainer.Resolve<ILocalStorage>();
        protected static UserSettings UserSettings => Storage.UserSettings;
        protected static AppStats AppStats => Storage.AppStats;

        protected static IUserSettingsRepository UserSettingsRepository => IOCContainer.Resolve<IUserSettingsRepository>();
        protected static IAppStatsRepository AppStatsRepository => IOCContainer.Resolve<IAppStatsRepository>();
        protected static IMessageService MessageService => IOCContainer.Resolve<IMessageService>();
    }
}
