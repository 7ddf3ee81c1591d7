/*
 * Wraps a delegate and an optional predicate as a WPF ICommand. With no predicate the command can
 * always execute, and CanExecuteChanged rides on CommandManager's global requery event.
 */
using System.Windows.Input;
using System;

namespace HashCalculator {
    class DelegateCommand : ICommand {
        public DelegateCommand(Action<object> execute) : this(execute, null) {}

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute) {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter) {
            return canExecute == null || canExecute(parameter);
        }

        /// <summary>
        /// Handlers are forwarded to CommandManager.RequerySuggested, so callers refresh button
        /// state by calling CommandManager.InvalidateRequerySuggested.
        /// </summary>
        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter) {
            execute(parameter);
        }

        Action<object> execute;
        Func<object, bool> canExecute;
    }
}
