/*
 * Runs the main window. It restores its saved position and size from settings, registers the
 * content views with the global form switcher and shows the main content. When closing, it saves
 * its normal-state geometry and then either quits directly or, while any source is scanning,
 * cancels the close and asks the user. On Yes, the scanning sources are marked as aborted and the
 * application shuts down explicitly with exit code 9. Setting ShutdownOngoing first makes any
 * later Closing call stop after saving geometry. The native window handle goes to the scan view
 * model once it exists, and that view model is closed down when the window closes.
 */
using Everdoc.Controls.InternalMessageBox;
using Everdoc.Models;
using Everdoc.Models.Enums;
using Everdoc.ViewModels;
using Everdoc.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Linq;

namespace Everdoc.Forms
{

    public partial class MainWindow
    {
        /// <summary>
        /// This is set only when the user confirms quitting during a scan. Once it is true,
        /// m_window_Closing skips the scan check and the shutdown call.
        /// </summary>
        public bool ShutdownOngoing { get; set; }
        public MainWindow()
        {
            InitializeComponent();
            CustomWindowStyle1.MainWindow = this;
            Instance = this;

            DataContext = App.EverDocBaseViewModel;

            // Each coordinate is checked on its own against the working areas of all screens, and
            // X and Y may match different screens. A coordinate outside every screen is not
            // applied. For example, X=5000 with screens ending at 1920 keeps the default Left
            // while a valid Top is still used.
            int posx = AbSettings.G.Sk.GetValue("Defaults.MainWindowPositionX", 10);
            int posy = AbSettings.G.Sk.GetValue("Defaults.MainWindowPositionY", 10);
            bool posxInScreen = false;
            bool posyInScreen = false;
            foreach (var screen in ScreenHelper.AllScreens())
            {
                if (screen.WorkingArea.Left <= posx && posx < screen.WorkingArea.Right)
                {
                    posxInScreen = true;
                }
                if (screen.WorkingArea.Top <= posy && posy < screen.WorkingArea.Bottom)
                {
                    posyInScreen = true;
                }
            }
            if (posxInScreen)
            {
                Left = posx;
            }
            if (posyInScreen)
            {
                Top = posy;
            }
            // A value of -1 means no saved width. A saved width at or below MinWidth is raised to
            // MinWidth, so 300 with a MinWidth of 400 becomes 400. A MinWidth of 0 skips this
            // clamp.
            int width = AbSettings.G.Sk.GetValue("Defaults.MainWindowWidth", -1);
            if (width != -1)
            {
                if (MinWidth != 0 && width <= MinWidth)
                {
                    width = (int)MinWidth;
                }
                Width = width;
            }

            // Height follows the same rule as width, checked against MinHeight.
            int height = AbSettings.G.Sk.GetValue("Defaults.MainWindowHeight", -1);
            if (height != -1)
            {
                if (MinHeight != 0 && height <= MinHeight)
                {
                    height = (int)MinHeight;
                }
                Height = height;
            }
            MainGrid.Children.Add(EverDocIMessageBox.GetMessageboxPanel());
            InitiResizer();
            // All content views are registered to ContentFormSwitcher here, before the SwitchTo
            // call at the end shows MainContent.
            AbGui.GlobalFormSwitcher.Instance.Register<Controls.Content.MainContent>(ContentFormSwitcher);
            AbGui.GlobalFormSwitcher.Instance.Register<Controls.Content.DetailContentImage>(ContentFormSwitcher);
            AbGui.GlobalFormSwitcher.Instance.Register<Controls.Content.DetailContentDocument>(ContentFormSwitcher);
            AbGui.GlobalFormSwitcher.Instance.Register<Controls.Content.DetailContentTable>(ContentFormSwitcher);
            AbGui.GlobalFormSwitcher.Instance.Register<Controls.Content.DetailContentText>(ContentFormSwitcher);
            AbGui.GlobalFormSwitcher.Instance.Register<Controls.Content.SettingContent>(ContentFormSwitcher);
            AbGui.GlobalFormSwitcher.Instance.Register<Controls.Content.ScanContent>(ContentFormSwitcher);
            // This copies the maximized state into the view model and raises IsWindowMaximized by
            // name, so bindings read the new value.
            StateChanged += (a, b) =>
                {
                    App.EverDocBaseViewModel.MainWindowViewModel.IsWindowMaximized = WindowState == WindowState.Maximized;
                    App.EverDocBaseViewModel.MainWindowViewModel.InvokePropertyChanged("IsWindowMaximized");
                };
            AbGui.GlobalFormSwitcher.Instance.SwitchTo<Controls.Content.MainContent>(App.EverDocBaseViewModel, null, AbGui.FormSwitcher.MoveingTypes.NoChange);
        }
        public static MainWindow Instance { get; set; }
        #region event handler

        private void m_window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Geometry is saved only for a visible window in normal state, so a maximized or
            // minimized size never becomes the default. Width and height are stored only if they
            // are smaller than the primary screen's working area and not below the minimum.
            // Position is stored whenever this branch runs.
            if (WindowState != WindowState.Minimized && WindowState != WindowState.Maximized && Visibility == Visibility.Visible)
            {
                if ((int)Width < ScreenHelper.Primary.WorkingArea.Width && (int)Width >= MinWidth)
                {
                    AbSettings.G.Sk.SetEntry("Defaults.MainWindowWidth", (int)Width);
                }

                if ((int)Height < ScreenHelper.Primary.WorkingArea.Height && (int)Height >= MinHeight)
                {
                    AbSettings.G.Sk.SetEntry("Defaults.MainWindowHeight", (int)Height);
                }
                AbSettings.G.Sk.SetEntry("Defaults.MainWindowPositionX", (int)Left);
                AbSettings.G.Sk.SetEntry("Defaults.MainWindowPositionY", (int)Top);

            }
            if (ShutdownOngoing)
            {
                return;
            }
            // The close is cancelled here. Quitting then happens only from the callback when the
            // answer is Yes, and any other answer leaves the window open.
            if (App.EverDocBaseViewModel.AnythingScanning())
            {
                e.Cancel = true;
                EverDocIMessageBox.Show(C.L.EverDoc_QuitWhileScanning, IMessageBoxImage.Question, MessageBoxButton.YesNo,
                                        result =>
                                            {
                                                if (result == MessageBoxResult.Yes)
                                                {
                                                    ShowBuyFormViewer();
                                                    // Sources still scanning are set to ScanAbort before
                                                    // shutdown starts.
                                                    App.EverdocEnvironment.DataSources.Where(x => x.State == DataSourceState.Scanning).ToList().ForEach(source => {
                                                        source.State = DataSourceState.ScanAbort;
                                                    });
                                                    ShutdownOngoing = true;
                                                    Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                                                    Application.Current.Shutdown(9);
                                                }
                                            });
            }
            else
            {
                ShowBuyFormViewer();
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                Application.Current.Shutdown(9);
            }
        }

        /// <summary>
        /// The dialog is skipped when App.ClosedBecauseDoesntWantToRegister is set. Otherwise
        /// ShowDialog blocks the shutdown path until the dialog is closed.
        /// </summary>
        private static void ShowBuyFormViewer()
        {
            if (!App.ClosedBecauseDoesntWantToRegister)
            {
                var b = new BuyFormViewer();
                b.ShowDialog();
            }
        }

        private void m_window_Loaded(object sender, RoutedEventArgs e)
        {
            // A left-button press anywhere on Header starts a window drag. The MouseDown handler
            // below toggles maximize on a left double click, but only when the event source is a
            // Grid, so double clicks on other header controls are ignored.
            Header.MouseLeftButtonDown += (a, b) => DragMove();
            Header.MouseDown += (o, e1) =>
                {
                    if (e1.Source.GetType() == typeof(Grid))
                    {
                        if (e1.ChangedButton == MouseButton.Left && e1.ClickCount == 2)
                        {
                            var viewModel = DataContext as EverDocBaseViewModel;
                            if (viewModel != null)
                            {
                                viewModel.MainWindowViewModel.MaximizeApplicationCommand.Execute(this);
                            }
                        }
                    }
                };
        }

        #endregion event handler
        /// <summary>
        /// The native handle exists only from this point on, so it is handed to the scan view model
        /// here and not in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            var interopHelper = new System.Windows.Interop.WindowInteropHelper(this);
            App.EverDocBaseViewModel.ScanContentViewModel.WindowHandle = interopHelper.Handle;
        }

        /// <summary>
        /// The scan view model is shut down before the base close handling runs.
        /// </summary>
        protected override void OnClosed(System.EventArgs e)
        {
            App.EverDocBaseViewModel.ScanContentViewModel.CloseDown();
            base.OnClosed(e);
        }


        /// <summary>
        /// Items that are not a DataSourceViewModel keep the acceptance they arrived with.
        /// </summary>
        private void ActiveDataSources_OnFilter(object sender, FilterEventArgs e)
        {
            var ds = e.Item as DataSourceViewModel;
            if (ds != null)
            {
                e.Accepted = ds.State == DataSourceState.Ready || ds.State == DataSourceState.ScanAbort || ds.State == DataSourceState.Scanning || ds.State == DataSourceState.FolderNotFound;
            }
        }
    }
}
