// Stand-in for GalaSoft.MvvmLight.Command.RelayCommand<T> from the MvvmLight library
// (only what src/ calls: the RelayCommand<T>(execute) constructor and the ICommand members).
using System;
using System.Windows.Input;

namespace GalaSoft.MvvmLight.Command
{
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        // Nothing raises this event: src/ never calls RaiseCanExecuteChanged.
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
            _execute(Convert(parameter));
        }

        private static T Convert(object parameter)
        {
            if (parameter == null)
            {
                return default(T);
            }
            if (parameter is T t)
            {
                return t;
            }
            // A plain conversion (e.g. a string CommandParameter for a RelayCommand<int>).
            return (T)System.Convert.ChangeType(parameter, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
