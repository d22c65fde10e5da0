/*
 * Exposes a delegate, plus an optional predicate, as a WPF ICommand whose parameter is cast to the
 * reference type T before each call. With no predicate the command can always run; otherwise
 * CanExecute defers to the predicate. Bound controls re-query CanExecute only when the owner calls
 * RaiseCanExecuteChanged.
 */
using System;
using System.Windows.Input;


namespace OscilloscopeBase.Mvvm
{
    public class DelegateCommand<T> : ICommand
        where T : class
    {
        private readonly Action<T> _execute = null;
        private readonly Predicate<T> _canExecute = null;

        public DelegateCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action<T> execute, Predicate<T> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            if (_canExecute == null)
                return true;

            // A parameter that is not a T makes this cast throw; null passes through as null.
            return _canExecute((T)parameter);
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }

        #endregion

        public void RaiseCanExecuteChanged()
        {
            if (this.CanExecuteChanged != null)
                CanExecuteChanged(this, EventArgs.Empty);
        }
    }
}
