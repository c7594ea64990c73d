/*
 * Wraps an action and an optional predicate as a WPF command. Each handler added to
 * CanExecuteChanged is kept in a private delegate and also hooked to
 * CommandManager.RequerySuggested, so it hears both an explicit RaiseCanExecuteChanged and WPF's
 * own re-queries. Removing the handler unhooks it from both.
 */
using System;
using System.Windows.Input;

namespace SelraNia.Mvvm
{
    /// <summary>
    /// Runs an action, optionally gated by a predicate. CanExecuteChanged is raised on request and
    /// whenever WPF re-queries its commands.
    /// </summary>
    public class RelayCommand : IRaiseCanExecuteChanged
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;
        private EventHandler _canExecuteChanged;

        public RelayCommand(Action execute) : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { _canExecuteChanged += value; CommandManager.RequerySuggested += value; }
            remove { _canExecuteChanged -= value; CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// With no predicate the command is always enabled; the parameter is ignored here and by
        /// Execute.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter) => _execute();

        public void RaiseCanExecuteChanged() => _canExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
