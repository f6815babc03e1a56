/*
 * Wraps a pair of delegates as a WPF ICommand: Execute passes its parameter to the action, and
 * CanExecute asks the predicate or returns true when none was given. Subscribers to
 * CanExecuteChanged are handed to CommandManager.RequerySuggested, so WPF's own requery decides
 * when they are raised.
 */
using System;
using System.Windows.Input;

namespace Zenronex.Altevio.RalsaBex
{
    /// <summary>
    /// A command that runs the given actions
    /// </summary>
    public sealed class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
