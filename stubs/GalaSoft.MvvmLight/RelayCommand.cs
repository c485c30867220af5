// Stand-in for GalaSoft.MvvmLight.Command.RelayCommand (MvvmLightLibs is not served here).
using System;
using System.Windows.Input;

namespace GalaSoft.MvvmLight.Command
{
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;

        public RelayCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
