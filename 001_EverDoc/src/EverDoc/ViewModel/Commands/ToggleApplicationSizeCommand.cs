/*
 * Toggles the main window between maximized and normal; any state other than maximized, minimized
 * included, becomes maximized.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace EverDoc.ViewModel.Commands
{
    public class ToggleApplicationSizeCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            Application.Current.MainWindow.WindowState = Application.Current.MainWindow.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            // Fired after each toggle, although CanExecute always returns true.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter) => true;
    }
}
