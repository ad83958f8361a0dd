// Stands in for the host framework's NationalInstruments.Core.RelayCommand: a command that runs the action
// it is given, when the check it may be given allows; WPF asks again when it
// suggests a requery.
using System;
using System.Windows.Input;

namespace NationalInstruments.Core
{
    public sealed class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>Raised when WPF suggests that commands check again whether they can run.</summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

        public void Execute(object parameter) => _execute(parameter);
    }
}
