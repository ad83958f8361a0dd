// Stands in for the host framework's NationalInstruments.Core.RelayCommand: a command that runs the action
// it is given.
using System;
using System.Windows.Input;

namespace NationalInstruments.Core
{
    public sealed class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        public RelayCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }
}
