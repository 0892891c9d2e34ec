/*
 * Gives bindable models a PropertyChanged event and shortcuts to the session service and local
 * storage. UserSettings and AppStats are read through that storage.
 */
using System.ComponentModel;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Models;

namespace FoodJournal.Models
{
    /// <summary>
    /// Base for bindable models. Services are resolved on each access, as in BasePageModel.
    /// </summary>
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected ISessionService Session => IOCContainer.Resolve<ISessionService>();
        protected ILocalStorage Storage => IOCContainer.Resolve<ILocalStorage>();
        protected UserSettings UserSettings => Storage.UserSettings;
        protected AppStats AppStats => Storage.AppStats;

        protected void OnPropertyChanged(string name)
        {
            // With no subscribers the event is null and nothing happens. An empty name tells
            // bindings that every property changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
