using System;
using System.Windows.Input;

namespace Melratra
{
    /// <summary>
    /// A parameterless ICommand filled through its properties, as the tray menu commands are.
    /// Without CanExecuteFunc it can always run; without CommandAction it does nothing.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        public Action CommandAction { get; set; }

        public Func<bool> CanExecuteFunc { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return CanExecuteFunc == null || CanExecuteFunc();
        }

        public void Execute(object parameter)
        {
            CommandAction?.Invoke();
        }
    }
}
