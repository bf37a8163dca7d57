/*
 * Wraps a parameterless action as a WPF ICommand whose enabled state is fixed at construction;
 * Execute ignores its parameter and just invokes the stored action.
 */
using System;
using System.Windows.Input;

namespace IxroVex
{
    public class CommandHandler : ICommand
    {
        private Action _action;
        private bool _canExecute;

        public CommandHandler(Action action, bool canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            _action.Invoke();
        }
    }
}
