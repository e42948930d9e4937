/*
 * Wraps a delegate as a WPF ICommand; with no predicate the command is always enabled, and
 * listeners hear of a change only when RaiseCanExecuteChanged is called.
 */
using System;
using System.Windows.Input;

namespace TorroTia
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _executeAction;
        private readonly Func<object, bool> _canExecuteFunc;

        public RelayCommand(Action<object> executeAction, Func<object, bool> canExecuteFunc = null)
        {
            // A null action is rejected here, so Execute needs no null check.
            _executeAction = executeAction ?? throw new ArgumentNullException(nameof(executeAction));
            _canExecuteFunc = canExecuteFunc;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecuteFunc == null || _canExecuteFunc(parameter);
        }

        public void Execute(object parameter)
        {

            _executeAction(parameter);
        }

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
