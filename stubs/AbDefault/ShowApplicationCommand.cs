// Stand-in for AbDefault.ViewModel.Commands.ShowApplicationCommand of the maker's AbDefault library:
// brings the application's main window to the front, from any thread.
using System;
using System.Windows;
using System.Windows.Input;

namespace AbDefault.ViewModel.Commands
{
    public class ShowApplicationCommand : ICommand
    {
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
            var application = Application.Current;
            application?.Dispatcher.BeginInvoke(new Action(() =>
            {
                var window = application.MainWindow;
                if (window == null)
                {
                    return;
                }
                if (window.WindowState == WindowState.Minimized)
                {
                    window.WindowState = WindowState.Normal;
                }
                window.Show();
                window.Activate();
            }));
        }
    }
}
