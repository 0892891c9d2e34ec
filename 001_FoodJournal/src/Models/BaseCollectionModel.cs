/*
 * Each service property resolves from IOCContainer on every access, so nothing is cached.
 * UserSettings and AppStats resolve the storage again each time they are read.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using FoodJournal.Framework;
using FoodJournal.Framework.Interfaces;
using FoodJournal.Framework.Models;

namespace FoodJournal.Models
{
    /// <summary>
    /// Bindable list of rows with the same service access as BaseModel.
    /// </summary>
    public class BaseCollectionModel<T> : ObservableCollection<T>
    {
        protected ISessionService Session => IOCContainer.Resolve<ISessionService>();
        protected ILocalStorage Storage => IOCContainer.Resolve<ILocalStorage>();
        protected UserSettings UserSettings => Storage.UserSettings;
        protected AppStats AppStats => Storage.AppStats;

        /// <summary>
        /// Raises the collection's own PropertyChanged for a custom property name through
        /// ObservableCollection's protected overload.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(name));
        }
    }
}
