using System;
using System.Windows.Input;

namespace LanreVex.CommonLibrary.UI.ViewModels.Base
{
    /// <summary>
    /// A command that runs an action.
    /// </summary>
    public class CommandHandler : ICommand
    {
        private readonly Action _action;

        public CommandHandler(Action action)
        {
            _action = action;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _action();
    }

    /// <summary>
    /// A command that runs an action on the command parameter.
    /// </summary>
    /// <typeparam name="T">The type of the command parameter.</typeparam>
    public class CommandHandler<T> : ICommand
    {
        private readonly Action<T> _action;

        public CommandHandler(Action<T> action)
        {
            _action = action;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _action((T)parameter);
    }
}
