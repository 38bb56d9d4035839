/*
 * An ICommand that passes its parameter straight to a stored action, and that is always
 * executable.
 */
using System;
using System.Windows.Input;

namespace Brimeto.AuthAPI.View
{
    public class SimpleRelayCommand : ICommand
    {
        private readonly Action<object> _action;

        public SimpleRelayCommand(Action<object> action)
        {
            _action = action;
        }

        public bool CanExecute(object parameter)
        {
            return true; // Assuming that the command can always execute
        }

        /// <summary>
        /// Handlers are discarded, so this event never fires; together with CanExecute always
        /// returning true, bound controls stay enabled.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public void Execute(object parameter)
        {
            _action(parameter);
        }
    }
}
