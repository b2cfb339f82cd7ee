/*
 * Wraps delegates as WPF ICommand objects. Execute casts the parameter to T and runs the action.
 * CanExecute returns true when no condition was given and otherwise returns the condition's
 * result. CanExecuteChanged is routed to CommandManager.RequerySuggested, so WPF re-checks on its
 * own. The non-generic form adapts parameterless delegates by ignoring the object parameter.
 */
using System;
using System.Windows.Input;

namespace FastFotoWin.ViewModel.Core
{
    /// <summary>
    /// A command that runs an action, enabled while its condition holds; WPF asks again whenever
    /// the command manager suggests it.
    /// </summary>
    public class RelayCommand : RelayCommand<object>
    {
        public RelayCommand(Action execute, Func<bool> canExecute = null)
            : base(parameter => execute(), canExecute == null ? (Func<object, bool>)null : parameter => canExecute())
        {
        }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }
}
