using System;
using System.Windows;
using System.Windows.Input;

namespace EverDoc.ViewModel.Commands
{
    public class MinimizeApplicationCommand : ICommand
    {
        /// <summary>
        /// Goes through CommandManager, so bound controls query CanExecute again on the input
        /// that restores the window, not only after minimizing.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            // Lets bound controls query CanExecute again, which is now false.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The command is disabled while the main window is minimized.
        /// </summary>
        public bool CanExecute(object parameter) => Application.Current.MainWindow.WindowState != WindowState.Minimized;
    }
}
