/*
 * Code-behind for the main WPF window, driven by a MainWindowViewModel in DataContext. It stores
 * itself in a static Instance, adds the shared message box panel to its grid and copies the
 * maximized state into the view model. Once the native handle exists it hands it to the scan view
 * model, and it shuts that view model down when the window closes. Closing is intercepted: while
 * something scans or a progress bar shows, the close is cancelled and a Yes/No box asks first.
 * PerformShutdown then sets ShutdownOngoing so the closing handler lets the later close pass
 * without asking again.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using EverDoc.ViewModel.ViewModels;
using AbDefault;
using EverDoc.Model.Enums;
using EverDoc.Model;
using EverDoc.Model.Messages;
using EverDoc.View.Controls.InternalMessageBox;

namespace EverDoc.View.Windows
{
    public partial class MainWindow
    {
        public static MainWindow Instance { get; private set; }
        public bool ShutdownOngoing { get; set; }

        public MainWindow()
        {
            AbstractApplication.Log?.Info("Initializing MainWindow...");
            InitializeComponent();
            // Set on every construction, so it refers to the most recently created window.
            Instance = this;
            MainGrid.Children.Add(EverDocIMessageBox.GetMessageboxPanel());
            // Keeps IsWindowMaximized in step with any state change, including ones made by the
            // user rather than the view model; does nothing if DataContext is not a
            // MainWindowViewModel.
            StateChanged += (sender, args) => {
                if (DataContext is MainWindowViewModel viewModel)
                {
                    viewModel.IsWindowMaximized = WindowState == WindowState.Maximized;
                }
            };
            AbstractApplication.Log?.Info("Done initializing MainWindow.");
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // After a failed start the cast of DataContext is skipped, and the scan view model
            // never receives a window handle.
            if (App.InitFailed)
            {
                return;
            }
            ((MainWindowViewModel)DataContext).ScanContentViewModel.WindowHandle = new WindowInteropHelper(this).Handle;
        }

        protected override void OnClosed(EventArgs e)
        {
            // After a failed start both CloseDown and base.OnClosed are skipped.
            if (App.InitFailed)
            {
                return;
            }
            ((MainWindowViewModel)DataContext).ScanContentViewModel.CloseDown();
            base.OnClosed(e);
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            if (ShutdownOngoing || App.InitFailed)
            {
                return;
            }

            var dc = (MainWindowViewModel)DataContext;
            if (dc.AnythingScanning)
            {
                // The close is refused now; the window only goes away if the user answers Yes,
                // through PerformShutdown.
                e.Cancel = true;
                EverDocIMessageBox.Show(
                    AbstractApplication.Language.GetTranslation("EverDoc.QuitWhileScanning"),
                    IMessageBoxImage.Question,
                    MessageBoxButton.YesNo,
                    result =>
                    {
                        if (result == MessageBoxResult.Yes)
                        {
                            // Each source still in Scanning is switched to ScanAbort before
                            // shutting down.
                            foreach (DataSource scanningDataSource in
                                     dc.EverDocEnvironmentService.DataSources
                                         .Where(ds => ds.State == DataSourceState.Scanning))
                            {
                                scanningDataSource.State = DataSourceState.ScanAbort;
                            }

                            PerformShutdown();
                        }
                    }
                );
            }
            else if (dc.ShowProgressBar)
            {
                e.Cancel = true;
                string text = dc.ProgressBarText;
                EverDocIMessageBox.Show(
                    AbstractApplication.Language.GetTranslation("EverDoc.QuitWhileInProgress"),
                    IMessageBoxImage.Question,
                    MessageBoxButton.YesNo,
                    result =>
                    {
                        if (result == MessageBoxResult.Yes)
                        {
                            PerformShutdown();
                        }
                    }
                );
            }
            else
            {
                PerformShutdown();
            }
        }

        private void PerformShutdown()
        {
            ShutdownOngoing = true;
            // OnExplicitShutdown keeps the application from ending by itself as windows close, so
            // it ends through Shutdown with exit code 9.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Application.Current.Shutdown(9);
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            AbstractApplication.Log.Info("MainWindow loaded.");
            // Lets the custom header drag the window with the left button.
            Header.MouseLeftButtonDown += (s, args) => DragMove();
            Header.MouseDown += (o, e1) =>
            {
                // Only a left double-click whose source is a Grid runs the maximize command, so
                // double-clicks on other header controls are ignored.
                if (e1.Source.GetType() == typeof(Grid) && e1.ChangedButton == MouseButton.Left && e1.ClickCount == 2)
                {
                    if (DataContext is MainWindowViewModel viewModel)
                    {
                        viewModel.MaximizeApplicationCommand.Execute(this);
                    }
                }
            };
        }

        /// <summary>
        /// Closes the dialog that is shown, for the dialogs whose view model has no command for it.
        /// </summary>
        private void CloseDialog(object sender, RoutedEventArgs e)
        {
            // Publishes ShowDialog for the dialog currently shown, with false to hide it.
            App.MessageHub.Publish(new ShowDialog(((MainWindowViewModel)DataContext).DialogShown, false));
        }

        /// <summary>
        /// Upon keydown on a TextBox the FocusedElement will be cleared when escape key is pressed
        /// </summary>
        /// <param name="sender">Textbox</param>
        /// <param name="e"></param>
        private void UnfocusTextBox(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (sender is TextBox tb)
                {
                    // Clears the logical focus within the TextBox's focus scope as well as
                    // keyboard focus, so the TextBox no longer counts as the focused element.
                    FocusManager.SetFocusedElement(FocusManager.GetFocusScope(tb), null);
                }
                Keyboard.ClearFocus();
            }
        }
    }
}
