using System;
using System.Windows.Input;

namespace OscilloscopeBase.Mvvm {
    /// <summary>
    /// ICommand that raises CanExecuteChanged only when a CanExecute call returns a different
    /// result than the last one.
    /// </summary>
    public class DelegateCommand : ICommand {
        private Func<object, bool> canExecute;

        private Action<object> executeAction;

        private bool canExecuteCache;

        private bool raisingCanExecuteChanged;

        /// <summary>
        /// Both delegates are required. A null delegate throws when its command method is called.
        /// </summary>
        public DelegateCommand(Action<object> executeAction, Func<object, bool> canExecute) {
            this.executeAction = executeAction;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) {
            bool tempCanExecute = canExecute(parameter);

            // The event is raised from inside CanExecute itself. A listener that queries again, with
            // this or another parameter, gets its result without a new event, so the raising stops.
            if (canExecuteCache != tempCanExecute) {
                canExecuteCache = tempCanExecute;
                if (CanExecuteChanged != null && !raisingCanExecuteChanged) {
                    raisingCanExecuteChanged = true;
                    try {
                        CanExecuteChanged(this, new EventArgs());
                    } finally {
                        raisingCanExecuteChanged = false;
                    }
                }
            }
            return tempCanExecute;
        }

        public void Execute(object parameter) {
            executeAction(parameter);
        }
    }
}
