/*
 * ICommand that runs a stored action with the command parameter and is always executable.
 */
using System;
using System.Windows.Input;

namespace Brimeto.AuthAPI.View
{
    public class SimpleRelayCommand : ICommand
    {
        private readonly Action<object>? _action;

        public SimpleRelayCommand(Action<object> action)
        {
            _action = action;
        }

        public bool CanExecute(object? parameter)
        {
            return true;
        }

        public event EventHandler? CanExecuteChanged
        {
            // Handlers are discarded, so this event never fires and bound controls never re-query
            // CanExecute.
            add { }
            remove { }
        }

        public void Execute(object? parameter)
        {
            _action!(parameter!);
        }
    }
}
