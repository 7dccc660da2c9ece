/*
 * Holds the state behind the main window: which view and dialog are shown, which document is open
 * in the detail view, and the text of the progress bar. It learns about changes in two ways.
 * Messages from the hub drive view switches, dialogs, document display and progress updates, and
 * bound commands turn button clicks into those same messages or into window actions. Progress
 * entries can arrive from worker threads. They are kept in a sorted set guarded by one lock, so
 * the bar shows the highest-priority entry and stays visible while any entry remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AbCommons.Commands;
using AbCommons.Helper;
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EverDoc.Helpers;
using EverDoc.Model.Enums;
using EverDoc.Model.Messages;
using EverDoc.Services;
using EverDoc.View.Controls.InternalMessageBox;
using EverDoc.ViewModel.ViewModels.Scan;
using EverDocCommons.Model;
using ZetaLongPaths;

namespace EverDoc.ViewModel.ViewModels
{
    /// <summary>
    /// Contains all main window related functionality
    /// </summary>
    public sealed class MainWindowViewModel : EverDocBaseViewModel
    {
        #region Fields

        /// <summary>
        /// Static, so every instance of this view model shares the one lock, although each has its
        /// own progress list.
        /// </summary>
        private static readonly object _progressLock = new object();

        private readonly ILanguage _language;

        private readonly ScanContentViewModel _scanContentViewModel;
        private readonly EverDocViewModel _everDocViewModel;

        /// <summary>
        /// Ordered by ProgressTextComparer. Its Min is the entry the bar shows: the highest
        /// priority, and among equal priorities the one added first.
        /// </summary>
        private readonly SortedSet<ProgressText> _progressTextList =
            new SortedSet<ProgressText>(new ProgressTextComparer());

        /// <summary>
        /// Set only after the scanner sources reload without an exception, so a failed reload is
        /// tried again on the next scan command.
        /// </summary>
        private bool _scannerInitialized;
        private bool _isWindowMaximized;
        private bool _showBlurredBackground;

        private DocumentViewModel _currentDetailDocumentViewModel;

        private Dialog _dialogShown;

        /// <summary>
        /// The view the main window shows at start; SwitchView and ShowDocument replace it.
        /// </summary>
        private string _selectedView = "MainView";

        /// <summary>
        /// Grows by one on each AddProgressText, under the lock, and gives every entry a sequence
        /// number that breaks ties between equal priorities.
        /// </summary>
        private int _progressCounter;
        private bool _isExternalDialogShowing;

        #endregion

        #region Properties

        /// <summary>
        /// Opens the settings view
        /// </summary>
        public ICommand ShowSettingsCommand { get; set; }

        /// <summary>
        /// Resets the textfilter input field
        /// </summary>
        public ICommand ClearTextFilterCommand { get; set; }

        /// <summary>
        /// Starts the scanning dialog
        /// </summary>
        public ICommand ScanDocumentCommand { get; set; }

        /// <summary>
        /// Opens the EverDoc manual
        /// </summary>
        public ICommand ShowManualCommand { get; set; }

        /// <summary>
        /// Closes the application (wpf window)
        /// </summary>
        public ICommand CloseApplicationCommand { get; set; }

        /// <summary>
        /// Minimizes the application (wpf window)
        /// </summary>
        public ICommand MinimizeApplicationCommand { get; set; }

        /// <summary>
        /// Maximizes the application (wpf window)
        /// </summary>
        public ICommand MaximizeApplicationCommand { get; set; }

        /// <summary>
        /// Reloads all data sources
        /// </summary>
        public ICommand RefreshCommand { get; set; }

        /// <summary>
        /// Shows a QR code
        /// </summary>
        public ICommand ShowQRCodeCommand { get; set; }

        /// <summary>
        /// Indicates whether window is maximized
        /// </summary>
        public bool IsWindowMaximized
        {
            get => _isWindowMaximized;
            set => SetProperty(ref _isWindowMaximized, value);
        }

        /// <summary>
        /// Indicates whether blurred background shown
        /// </summary>
        public bool ShowBlurredBackground
        {
            get => _showBlurredBackground;
            private set => SetProperty(ref _showBlurredBackground, value);
        }

        /// <summary>
        /// Indicates whether dialog is shown
        /// </summary>
        public bool IsExternalDialogShowing
        {
            get => _isExternalDialogShowing;
            private set => SetProperty(ref _isExternalDialogShowing, value);
        }

        /// <summary>
        /// Indicates which dialog is shown
        /// </summary>
        public Dialog DialogShown
        {
            get => _dialogShown;
            private set => SetProperty(ref _dialogShown, value);
        }

        /// <summary>
        /// Gets the current progress text with highest priority.
        /// </summary>
        public string ProgressBarText
        {
            get
            {
                string text = null;
                // Read under the same lock as the changes, which come from worker threads.
                lock (_progressLock)
                {
                    if (_progressTextList.Count > 0)
                    {
                        // The Count check keeps Min from being read on an empty set; with no
                        // entries the text stays null.
                        text = _progressTextList.Min?.Text;
                    }
                }

                return text;
            }
        }

        public string SelectedView
        {
            get => _selectedView;
            set => SetProperty(ref _selectedView, value);
        }

        /// <summary>
        /// Indicates whether to show/hide the progress bar.
        /// Progress bar is shown as long as we have progress texts within the list.
        /// </summary>
        public bool ShowProgressBar
        {
            get
            {
                lock (_progressLock)
                {
                    return _progressTextList.Count > 0;
                }
            }
        }

        /// <summary>
        /// Indicates wether any service is currently scanning
        /// </summary>
        public bool AnythingScanning
        {
            // Computed on each read and not raised through property-change notification here, so a
            // binding sees a new value only when it reads this property again.
            get => _everDocViewModel.AnythingScanning();
        }

        #endregion

        public GridSplitterViewModel GridSplitterViewModel { get; }

        /// <summary>
        /// Indicates which document is currently shown in detail view
        /// </summary>
        public DocumentViewModel CurrentDetailDocumentViewModel
        {
            get => _currentDetailDocumentViewModel;
            set => SetProperty(ref _currentDetailDocumentViewModel, value);
        }

        public EverDocEnvironmentService EverDocEnvironmentService { get; }

        internal ScanContentViewModel ScanContentViewModel => _scanContentViewModel;

        #region Constructor

        public MainWindowViewModel(
            IAbLog log,
            IMessageHub messageHub,
            ILanguage language,
            AppSettings appSettings,
            GridSplitterViewModel gridSplitterViewModel,
            ScanContentViewModel scanContentViewModel,
            EverDocEnvironmentService everDocEnvironmentService,
            EverDocViewModel everDocViewModel)
            : base(log, messageHub)
        {
            this._language = language;

            GridSplitterViewModel = gridSplitterViewModel;

            this._scanContentViewModel = scanContentViewModel;
            EverDocEnvironmentService = everDocEnvironmentService;

            this._everDocViewModel = everDocViewModel;

            // Commands are set up before the migration dialog may be shown, so they exist before
            // anything binds to them.
            InitCommands();

            if (appSettings.ShowMigrationDialog)
            {
                // Called directly rather than through the hub, because this only has to set this
                // instance's dialog properties.
                ShowDialog(new ShowDialog(Dialog.Migration, true));
            }
        }

        #endregion

        public void AddProgressText(string id, string text, ProgressBarPriority priority)
        {
            lock (_progressLock)
            {
                // Progress texts for file scans and mobile are not logged; every other priority
                // writes its text to the log.
                if (priority != ProgressBarPriority.FileScan && priority != ProgressBarPriority.Mobile)
                {
                    _log?.Info($"Progress Text: {text}");
                }

                _progressCounter++;
                // The ID is not checked for duplicates. Because the comparer never reports two
                // distinct entries as equal, adding the same ID twice keeps both entries in the
                // set.
                _progressTextList.Add(new ProgressText(_progressCounter, id, text, priority));

                // Both notifications are raised inside the lock, after the set has changed, so a
                // reader on any thread gets the new text and visibility.
                InvokePropertyChanged(nameof(ProgressBarText));
                InvokePropertyChanged(nameof(ShowProgressBar));
            }
        }

        public void RemoveProgressText(string id)
        {
            lock (_progressLock)
            {
                // Looks at entries in sorted order and takes the first with this ID. If an ID was
                // added more than once, only that one entry goes, and the rest stay until later
                // removals.
                var progressText = _progressTextList.FirstOrDefault(x => x.ID == id);
                if (progressText == null)
                {
                    return;
                }

                // SortedSet finds the element through the comparer, which returns 0 only for the
                // same reference. This works because progressText is the very instance held in the
                // set.
                _progressTextList.Remove(progressText);

                InvokePropertyChanged(nameof(ProgressBarText));
                InvokePropertyChanged(nameof(ShowProgressBar));
            }
        }

        protected override void SubscribeToMessages()
        {
            // Calls the base subscriptions first, then adds the five message types this view model
            // handles.
            base.SubscribeToMessages();

            _messageHub.Subscribe<SwitchView>(SwitchView);
            _messageHub.Subscribe<ShowDialog>(ShowDialog);
            _messageHub.Subscribe<ShowDocument>(ShowDocument);
            _messageHub.Subscribe<RemoveProgressText>(RemoveProgressText);
            _messageHub.Subscribe<UpdateProgressText>(UpdateProgressText);
        }

        private void InitCommands()
        {
            ClearTextFilterCommand = new RelayCommand(ClearTextFilter);
            ShowManualCommand = new RelayCommand(ShowManual);
            ShowSettingsCommand = new RelayCommand(ShowSettings);
            ScanDocumentCommand = new RelayCommand(ScanDocument);
            CloseApplicationCommand = new RelayCommand(CloseApplication);
            MinimizeApplicationCommand = new RelayCommand(MinimizeApplication);
            MaximizeApplicationCommand = new RelayCommand(MaximizeApplication);
            RefreshCommand = new RelayCommand(Refresh);
            ShowQRCodeCommand = new RelayCommand(ShowQRCode);
        }

        private void SwitchView(SwitchView obj)
        {
            // SwitchView messages meant for other containers, such as the settings view, are
            // ignored here.
            if (obj.ViewContainer == ViewContainer.MainWindow)
            {
                _log?.Info($"Switching MainWindow to '{obj.View}'...");
                SelectedView = obj.View;
            }
        }

        private void ShowDialog(ShowDialog obj)
        {
            // The blur is on for any shown dialog, but only Dialog.Other counts as an external
            // dialog. A hide message clears DialogShown to None whatever dialog it names.
            ShowBlurredBackground = obj.Show;
            IsExternalDialogShowing = obj.Show && obj.Dialog == Dialog.Other;

            DialogShown = obj.Show ? obj.Dialog : Dialog.None;
        }

        private void CloseApplication(object obj)
        {
            _log?.Info("<CloseApplicationCommand>");

            // The command parameter has to be the Window itself; any other parameter does nothing.
            if (obj is Window window)
            {
                window.Close();
            }
        }

        private static void MinimizeApplication(object obj)
        {
            if (obj is Window window)
            {
                window.WindowState = WindowState.Minimized;
            }
        }

        private static void MaximizeApplication(object obj)
        {
            if (obj is Window window)
            {
                // Toggles: a maximized window goes back to Normal, and a normal or minimized one
                // becomes maximized.
                window.WindowState =
                    window.WindowState != WindowState.Maximized ? WindowState.Maximized : WindowState.Normal;
            }
        }

        private void ShowDocument(ShowDocument obj)
        {
            if (obj.DocumentViewModel != null)
            {
                var documentViewModel = obj.DocumentViewModel;
                // If the file is missing, the user is asked whether to remove the document. The
                // method then returns without changing the view or the detail document.
                if (!ZlpIOHelper.FileExists(documentViewModel.FullFilePath))
                {
                    EverDocIMessageBox.Show(_language.GetTranslation("EverDoc.Main.Content.DocumentNotFound"),
                        IMessageBoxImage.Error, MessageBoxButton.YesNo,
                        result =>
                        {
                            if (result == MessageBoxResult.Yes)
                            {
                                // Removal runs on a background task so the message-box callback
                                // does not wait on it.
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    EverDocEnvironmentService.RemoveDocument(documentViewModel.Document, true, true);
                                });
                            }
                        });

                    return;
                }

                _log?.Info(
                    $"Showing document {documentViewModel.FullFilePath} and switching detail view to {documentViewModel.Type}...");
                // The detail document is set before the view switches, so it is already in place
                // when the view selected by its type appears.
                this.CurrentDetailDocumentViewModel = documentViewModel;
                SelectedView = documentViewModel.Type.ToViewName();
            }
        }

        private void ClearTextFilter(object obj)
        {
            _log?.Info("<ClearTextFilterCommand>");
            // If the parameter is not a TextBox, the message carries null.
            _messageHub.Publish(new ClearTextFilter(obj as TextBox));
        }

        private void ShowManual(object obj)
        {
            _log?.Info("<ShowManualCommand>");

            // German selection picks the German manual and any other language the English one.
            // Brazilian Portuguese, checked next, overrides that choice.
            var manual = _language.IsGermanSelected ? "EverDoc Benutzerhandbuch.pdf" : "EverDoc Manual.pdf";

            if (_language.SelectedLanguage.LanguageName.Equals("pt-BR", StringComparison.InvariantCultureIgnoreCase))
            {
                manual = "EverDoc Manual_PT.pdf";
            }

            var appPath = ApplicationPathHelper.GetApplicationPath();
            string pdfPath = ZlpPathHelper.Combine(appPath, manual);

            try
            {
                // Opens the PDF with whatever program the shell links to that path.
                System.Diagnostics.Process.Start(pdfPath);
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                // Only this native error code brings up the "no PDF reader" warning. Every Win32
                // failure is logged, whether or not the warning appears.
                if (e.NativeErrorCode == -2147221003)
                {
                    EverDocIMessageBox.Show(_language.GetTranslation("EverDoc.NoPdfReader"), IMessageBoxImage.Warning,
                        MessageBoxButton.OK, null);
                }

                _log?.Error("Kein Handbuch gefunden.", e);
            }
            catch (System.Exception e)
            {
                _log?.Error("Kein Handbuch gefunden.", e);
            }
        }

        private void Refresh(object obj)
        {
            _messageHub.Publish(new RefreshDataSources());
        }

        private void RemoveProgressText(RemoveProgressText obj)
        {
            RemoveProgressText(obj.ID);
        }

        private void ScanDocument(object obj)
        {
            _log?.Info("<ScanDocumentCommand>");

            try
            {
                // The sources reload only on the first successful scan command, and only if the
                // reload command can run at that moment.
                if (!_scannerInitialized && _scanContentViewModel.ReloadSourcesCommand.CanExecute(null))
                {
                    _scanContentViewModel.ReloadSourcesCommand.Execute(null);
                    _scannerInitialized = true;
                }
            }
            catch (COMException e)
            {
                _log?.Error("Error while reloading sources (#1.1)", e);
            }
            catch (Exception e)
            {
                _log?.Error("Error while reloading sources (#1.2)", e);
            }
            finally
            {
                // In finally, so the scan view opens even when the reload failed or was skipped.
                _messageHub.Publish(new SwitchView("ScanView", ViewContainer.MainWindow));
            }
        }

        private void ShowQRCode(object obj)
        {
            _log?.Info("<ShowQRCodeCommand>");

            _messageHub.Publish(new ShowDialog(Dialog.QRCode, true));
        }

        private void ShowSettings(object obj)
        {
            _log?.Info("<ShowSettingsCommand>");

            _messageHub.Publish(new SwitchView("SettingView", ViewContainer.MainWindow));
            // Two messages: the first switches the main window to settings, the second selects the
            // general page inside the settings container.
            _messageHub.Publish(new SwitchView("SettingsGeneralView", ViewContainer.SettingsView));
        }

        private void UpdateProgressText(UpdateProgressText obj)
        {
            // An update goes through AddProgressText, so it adds a new entry with a new counter
            // rather than changing an existing entry with the same ID.
            AddProgressText(obj.ID, obj.Message, obj.Priority);
        }

        /// <summary>
        /// One progress-bar entry. Counter gives the order it was added in, ID is the key used for
        /// removal, and Priority decides its rank in the set.
        /// </summary>
        private sealed class ProgressText
        {
            public ProgressText(int counter, string id, string text, ProgressBarPriority priority)
            {
                Counter = counter;
                ID = id;
                Text = text;
                Priority = priority;
            }

            public int Counter { get; private set; }

            public string ID { get; private set; }

            public string Text { get; private set; }

            public ProgressBarPriority Priority { get; private set; }

            public override bool Equals(object obj)
            {
                if (obj == null || GetType() != obj.GetType())
                {
                    return false;
                }

                var x = (ProgressText) obj;
                // Compares Counter, Text and Priority but not ID. Text must not be null, or Equals
                // throws. The sorted set itself uses the comparer, not this method.
                return Counter == x.Counter && Text.Equals(x.Text) && Priority == x.Priority;
            }

            public override int GetHashCode()
            {
                // overflow is fine, just wrap
                unchecked
                {
                    // Mixes the same three fields Equals compares, so equal entries get equal
                    // hashes. The product may overflow, and the unchecked block lets it wrap.
                    var hash = 13;
                    hash = hash * 7 + Counter.GetHashCode();
                    hash = hash * 7 + Text.GetHashCode();
                    hash = hash * 7 + Priority.GetHashCode();

                    return hash;
                }
            }
        }

        private sealed class ProgressTextComparer : IComparer<ProgressText>
        {
            /// <summary>
            /// Returns 0 only for the same instance. That lets the sorted set hold distinct entries
            /// even when all their fields match.
            /// </summary>
            public int Compare(ProgressText x, ProgressText y)
            {
                if (ReferenceEquals(x, y))
                {
                    return 0;
                }

                if (x.Priority == y.Priority)
                {
                    // Equal priority: the smaller counter sorts first. Counters 3 and 5 give -1,
                    // so entry 3 comes first and is shown before entry 5.
                    return x.Counter < y.Counter ? -1 : 1;
                }

                // Different priority: the larger enum value sorts first. With x.Priority 2 and
                // y.Priority 1, 2 < 1 is false, so the result is -1 and x becomes Min.
                return x.Priority < y.Priority ? 1 : -1;
            }
        }
    }
}
