/*
 * Adapts a pair of delegates to WPF's ICommand. CanExecuteChanged is forwarded to
 * CommandManager.RequerySuggested, so bound controls re-query CanExecute whenever WPF suggests it.
 */
using System;
using System.Windows.Input;

namespace MitaVel.UI
{
    class RelayCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public RelayCommand(Action execute, Func<bool>? canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object? parameter)
        {
            return CanExecute();
        }

        public void Execute(object? parameter)
        {
            Execute();
        }

        private bool CanExecute()
        {
            // A command built without a predicate can always execute.
            return canExecute == null || canExecute();
        }

        private void Execute()
        {
            execute?.Invoke();
        }
    }
}
