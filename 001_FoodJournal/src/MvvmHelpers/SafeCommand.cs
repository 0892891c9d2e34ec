using System;
using System.Windows.Input;
using FoodJournal.Framework.Logging;

namespace FoodJournal.MvvmHelpers
{
    /// <summary>
    /// Always executable command; an exception from its action is logged as a warning instead of
    /// crashing the app.
    /// </summary>
    public class SafeCommand : ICommand
    {
        readonly Action execute;

        public SafeCommand(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
            try
            {
                execute();
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, nameof(SafeCommand));
            }
        }
    }

    /// <summary>
    /// SafeCommand whose action takes the command parameter; a parameter of another type is logged
    /// like any other exception.
    /// </summary>
    public class SafeCommand<T> : ICommand
    {
        readonly Action<T> execute;

        public SafeCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
            try
            {
                execute((T)parameter);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, nameof(SafeCommand));
            }
        }
    }
}
