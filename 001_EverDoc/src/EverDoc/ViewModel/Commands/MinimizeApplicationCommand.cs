using System;
using System.Windows;
using System.Windows.Input;

namespace EverDoc.ViewModel.Commands
{
    public class MinimizeApplicationCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            // Raising this after minimizing lets bound controls query CanExecute again, which is
            // now false.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The command is disabled while the main window is minimized.
        /// </summary>
        public bool CanExecute(object parameter) => Application.Current.MainWindow.WindowState != WindowState.Minimized;
    }
}
