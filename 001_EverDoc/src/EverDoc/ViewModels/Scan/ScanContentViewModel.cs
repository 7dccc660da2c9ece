/*
 * Lets the user pick a TWAIN scanner, collect scanned pages as thumbnails and save them into the
 * selected data source, either as one file per page or as a single multi-page PDF. The constructor
 * builds the TwainSession and its event handlers first and then lists its sources, so InitScanner
 * must run before InitScannerViewModels. Assigning WindowHandle opens the session, choosing a
 * scanner opens its source, and CaptureCommand enables it. The session's DataTransferred event
 * then adds each page to CapturedImages. The save commands write files on a background task, add
 * them through the data source, and remove the saved pages from CapturedImages in a UI-context
 * continuation.
 */
using AbGui;
using AbSettings;
using AbSettingsKeeper;
using EverDocOfficeEnv.Enums;
using Everdoc.Controls.Content;
using Everdoc.Controls.InternalMessageBox;
using Everdoc.Helpers;
using Everdoc.Models;
using Everdoc.Models.Enums;
using Everdoc.Utils;
using Everdoc.ViewModels.Commands;
using NTwain;
using NTwain.Data;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ZetaLongPaths;

namespace Everdoc.ViewModels.Scan
{
    /// <summary>
    /// View-model backing the ScanContent user control
    /// </summary>
    public class ScanContentViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        /// Owner view-model: it gives access to the data source list, the settings view-model with
        /// the OCR flag, and the main content used by Back and the go-to-data-source prompt.
        /// </summary>
        private readonly EverDocBaseViewModel _baseViewModel;

        /// <summary>
        /// Stays null if InitScanner failed. Every member that reads it either checks for null or
        /// runs inside a catch.
        /// </summary>
        private TwainSession _session;

        /// <summary>
        /// Read by SaveScans: true with PDF combines all pages into one file; with JPG it is
        /// ignored.
        /// </summary>
        private bool _saveAsOneDocument;
        /// <summary>
        /// Owner window for the TWAIN source UI in Capture. Setting it to a non-zero value also
        /// opens the session.
        /// </summary>
        private IntPtr _winHandle;

        /// <summary>
        /// Index 0 of ScannerViewModels is always the placeholder entry; real scanners follow it.
        /// </summary>
        private ScannerViewModel _selectedScannerViewModel;
        private DataSourceViewModel _selectedDataSourceViewModel;
        private ScanFileFormat _selectedFileFormat;

        /// <summary>
        /// Starts false on each reload and is set true only when at least one real scanner exists.
        /// </summary>
        private bool _scannerViewModelComboboxEnabled;

        /// <summary>
        /// Set true before each background save and false in its continuation.
        /// </summary>
        private bool _showProgressBar;

        #endregion

        #region Commands

        /// <summary>
        /// The UI binds to these commands. InitCommands assigns them with their can-execute
        /// predicates.
        /// </summary>
        public ICommand BackCommand { get; set; }
        public ICommand CaptureCommand { get; set; }
        public ICommand ClearCommand { get; set; }
        public ICommand ClearMarkedCommand { get; set; }
        public ICommand ReloadSourcesCommand { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand SaveMarkedCommand { get; set; }
        public ICommand CallOkButtonCommand { get; set; }

        #endregion

        #region ObservableCollections

        /// <summary>
        /// Filled by InitScannerViewModels: a placeholder first, then one entry per TWAIN source in
        /// the session.
        /// </summary>
        public ObservableCollection<ScannerViewModel> ScannerViewModels { get; private set; }
        /// <summary>
        /// Pages added by _session_DataTransferred on the UI dispatcher and removed by Clear,
        /// ClearMarked or a save.
        /// </summary>
        public ObservableCollection<ScanImageViewModel> CapturedImages { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// Lower clamp bound for ThumbnailSize.
        /// </summary>
        public double MinThumbnailSize
        {
            get { return 50; }
        }

        /// <summary>
        /// Upper clamp bound for ThumbnailSize.
        /// </summary>
        public double MaxThumbnailSize
        {
            get { return 300; }
        }

        /// <summary>
        /// Also raises CanClearOrSave, because that result depends on this flag.
        /// </summary>
        public bool SaveAsOneDocument
        {
            get { return _saveAsOneDocument; }
            set {
                _saveAsOneDocument = value;

                InvokePropertyChanged("SaveAsOneDocument");
                InvokePropertyChanged("CanClearOrSave");
            }
        }

        // Gets the current state of the session.
        public int State
        {
            get
            {
                // Returns -1 when the session could not be created, so State == 4 checks fail
                // instead of throwing. In the TWAIN state model, 4 means a source is open and 3
                // means only the source manager is open.
                return _session?.State ?? -1;
            }
        }

        public bool ReadyForScan
        {
            // True only when a source is open and the selection is exactly a ScannerViewModel. The
            // exact type comparison rejects subclasses of ScannerViewModel.
            get { return State == 4 && SelectedScannerViewModel != null && SelectedScannerViewModel.GetType() == typeof(ScannerViewModel); }
        }

        public bool CanClearOrSave
        {
            get
            {
                // An empty list always gives false.
                if (CapturedImages.Count > 0)
                {
                    if (SaveAsOneDocument)
                    {
                        // A combined PDF accepts pages even if some report errors.
                        return true;
                    }
                    else if (!SaveAsOneDocument)
                    {
                        // For separate files at least one page must be free of errors; e.g. three
                        // pages where only one has errors still give true.
                        return CapturedImages.Any(x => !x.HasErrors());
                    }
                }
                return false;
            }
        }

        public IntPtr WindowHandle
        {
            get { return _winHandle; }
            set
            {
                // The handle is stored even when opening fails; exceptions are passed to G.log and
                // not rethrown.
                _winHandle = value;
                if (value != IntPtr.Zero)
                {
                    try
                    {
                        _session?.Open();
                    }
                    catch (Exception ex)
                    {
                        G.log("Error while opening TWAIN session");
                        G.log(ex);
                    }
                }
            }
        }

        public ScannerViewModel SelectedScannerViewModel
        {
            get { return _selectedScannerViewModel; }
            set
            {
                // Closes any open source before the equality check, so assigning the same scanner
                // again still closes its source and returns at the next check.
                if (_session != null && _session.State == 4)
                {
                    _session.CurrentSource.Close();
                }

                // Early return means the property-changed event below is raised only for a real
                // change.
                if (_selectedScannerViewModel == value)
                    return;

                _selectedScannerViewModel = value;

                // try to open in advance
                if (_selectedScannerViewModel != null && !_selectedScannerViewModel.IsPlaceHolder)
                {
                    try
                    {
                        // Opening ahead of time brings the session to state 4, which CanCapture
                        // and ReadyForScan require.
                        _selectedScannerViewModel.Open();
                    }
                    catch (SEHException ex)
                    {
                        // Reading Name is wrapped separately so that a failure there still leaves
                        // a message for G.log.
                        try
                        {
                            G.log("Error while opening scanner VM. (" + _selectedScannerViewModel.Name + ")");
                        }
                        catch
                        {
                            G.log("Error while opening scanner VM.");
                        }
                        G.log(ex);

                        // After a failed open, the placeholder is selected later at
                        // ApplicationIdle priority, not inside this setter call.
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                        {
                                            SelectedScannerViewModel = this.ScannerViewModels[0];
                                        }), DispatcherPriority.ApplicationIdle);
                    }
                }
                else
                {
                    // A null or placeholder selection is also redirected to index 0. When the
                    // placeholder is already selected, the scheduled call only closes an open
                    // source and then returns at the equality check, so no loop results.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                                    {
                                        SelectedScannerViewModel = this.ScannerViewModels[0];
                                    }), DispatcherPriority.ApplicationIdle);
                }

                // Raised after the field changes, even when the open above failed.
                InvokePropertyChanged("SelectedScannerViewModel");
            }
        }

        public DataSourceViewModel SelectedDataSourceViewModel
        {
            get
            {
                // Lazily falls back to the first data source flagged IsEverDocLibrary. If none
                // exists the result is null and the lookup runs again on the next get.
                if (_selectedDataSourceViewModel == null)
                {
                    _selectedDataSourceViewModel = _baseViewModel.DataSourceViewModels.FirstOrDefault(x => x.IsEverDocLibrary);
                }
                return _selectedDataSourceViewModel;
            }
            set
            {
                _selectedDataSourceViewModel = value;
                InvokePropertyChanged("SelectedDataSourceViewModel");
            }
        }

        /// <summary>
        /// Starts at 150, inside the 50 to 300 clamp range.
        /// </summary>
        private double _thumbSize = 150; // default thumbnail size

        public double ThumbnailSize
        {
            get { return _thumbSize; }
            set
            {
                // clamp
                if (value > MaxThumbnailSize)
                    value = MaxThumbnailSize;
                else if (value < MinThumbnailSize)
                    value = MinThumbnailSize;
                _thumbSize = value;
                InvokePropertyChanged("ThumbnailSize");
            }
        }

        public ScanFileFormat SelectedFileFormat
        {
            get { return _selectedFileFormat; }
            set
            {
                if (_selectedFileFormat != value)
                {
                    _selectedFileFormat = value;

                    // Persists the choice under the key InitScanFileFormat reads, so it survives a
                    // restart.
                    G.Sk.SetEntry("SelectedFileFormat", _selectedFileFormat.ToString());

                    InvokePropertyChanged("SelectedFileFormat");
                }
            }
        }

        public bool ScannerViewModelComboboxEnabled
        {
            get { return _scannerViewModelComboboxEnabled; }
            set
            {
                _scannerViewModelComboboxEnabled = value;
                InvokePropertyChanged("ScannerViewModelComboboxEnabled");
            }
        }

        public bool ShowProgressBar
        {
            get { return _showProgressBar; }
            set
            {
                _showProgressBar = value;
                InvokePropertyChanged("ShowProgressBar");
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Order matters: InitScanner creates _session before InitScannerViewModels enumerates its
        /// sources.
        /// </summary>
        public ScanContentViewModel(EverDocBaseViewModel baseViewModel)
        {
            _baseViewModel = baseViewModel;
            ScannerViewModels = new ObservableCollection<ScannerViewModel>();
            CapturedImages = new ObservableCollection<ScanImageViewModel>();

            InitScanFileFormat();
            InitCommands();
            InitScanner();
            InitScannerViewModels();
        }

        #endregion

        #region Init

        // Initialize the scan file format
        private void InitScanFileFormat()
        {
            // Assigns the field directly, not the property, so startup does not write the value
            // straight back to settings.
            AbSettingsKeeper.SettingEntry scanFileFormat = G.Sk.GetEntry("SelectedFileFormat");
            // A missing, null or blank entry gives PDF.
            if (scanFileFormat == null || scanFileFormat.Value == null || string.IsNullOrWhiteSpace(scanFileFormat.Value))
            {
                _selectedFileFormat = ScanFileFormat.PDF; // Default
            }
            else
            {
                // Compares against the enum name text the SelectedFileFormat setter stores. Any
                // other text, e.g. a different case, also falls back to PDF.
                if (scanFileFormat.Value.Equals(ScanFileFormat.PDF.ToString()))
                {
                    _selectedFileFormat = ScanFileFormat.PDF;
                }
                else if (scanFileFormat.Value.Equals(ScanFileFormat.JPG.ToString()))
                {
                    _selectedFileFormat = ScanFileFormat.JPG;
                }
                else
                {
                    _selectedFileFormat = ScanFileFormat.PDF; // Default
                }
            }
            InvokePropertyChanged("SelectedFileFormat");
        }

        /// <summary>
        /// Initializes an ordinal collection of scanner view model, to be used by the user control
        /// </summary>
        private void InitScannerViewModels()
        {
            try
            {
                // Set before sources are enumerated, so the listing below uses the data source
                // manager this flag selects.
                PlatformInfo.Current.PreferNewDSM = false;
                // The combo box stays disabled while the list is rebuilt.
                ScannerViewModelComboboxEnabled = false;
                // Clear also drops the placeholder, which is re-added next, so the placeholder
                // stays at index 0.
                ScannerViewModels.Clear();

                // first placeholder
                string msg = G.Language.GetEntry("ScanDialog_SelectScanner");
                ScannerViewModels.Add(new ScannerViewModel(msg));

                // then real scanners
                foreach (ScannerViewModel s in _session.Select(s => new ScannerViewModel() { DS = s }))
                {
                    ScannerViewModels.Add(s);
                }
                // A count of 1 means only the placeholder exists, so its text changes to the
                // no-scanner message.
                if (ScannerViewModels.Count == 1)
                {
                    ScannerViewModels[0].SetName(G.Language.GetEntry("ScanDialog_NoScanner"));
                }

                // Selecting the placeholder closes any open source through the setter.
                SelectedScannerViewModel = ScannerViewModels[0];
                LogScannerViewModelOverview();

                // The combo box is enabled one second later on a worker task, and only if a real
                // scanner was found.
                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(1000);

                    if (ScannerViewModels.Count > 1)
                    {
                        ScannerViewModelComboboxEnabled = true;
                    }
                });
            }
            catch (Exception ex)
            {
                G.log("Error while initializing TWAIN");
                G.log(ex);
            }
        }

        /// <summary>
        /// Initializes the commands to be used in the UI
        /// </summary>
        private void InitCommands()
        {
            // Back, Clear, Save and CallOkButton have no can-execute predicate. The others are
            // enabled only when their predicate allows.
            this.BackCommand = new RelayCommand(Back);
            this.CaptureCommand = new RelayCommand(Capture, CanCapture);
            this.ClearCommand = new RelayCommand(Clear);
            this.ClearMarkedCommand = new RelayCommand(ClearMarked, CanClearMarked);
            this.ReloadSourcesCommand = new RelayCommand(ReloadScannerViewModel, CanReloadSources);
            this.SaveCommand = new RelayCommand(Save);
            this.SaveMarkedCommand = new RelayCommand(SaveMarked, CanSaveMarked);
            this.CallOkButtonCommand = new RelayCommand(CallOkButton);
        }

        /// <summary>
        /// Initializes the TWAIN scanner and sets up broadcast events
        /// </summary>
        private void InitScanner()
        {
            try
            {
                // The application identity is built from the entry assembly and declares image and
                // audio data groups.
                var appId = TWIdentity.CreateFromAssembly(DataGroups.Image | DataGroups.Audio, Assembly.GetEntryAssembly());
                // The session is created here but only opened when WindowHandle receives a
                // non-zero value.
                _session = new TwainSession(appId);

                _session.TransferError += _session_TransferError;
                _session.TransferReady += _session_TransferReady;
                _session.DataTransferred += _session_DataTransferred;
                _session.SourceDisabled += _session_SourceDisabled;
                // Every state change refreshes the three properties that read the session state.
                _session.StateChanged += (s, e) =>
                {
                    InvokePropertyChanged("State");
                    InvokePropertyChanged("ReadyForScan");
                    InvokePropertyChanged("CanClearOrSave");
                };
            }
            catch (Exception ex)
            {
                // On failure _session stays null. Members that use it either check for null or are
                // guarded by a catch.
                G.log("Could not init TwainSession");
                G.log(ex);
            }
        }

        #endregion

        #region Command action methods

        /// <summary>
        /// Internal handler for the BackCommand
        /// </summary>
        private void Back(object obj)
        {
            // Captured pages are kept when switching back to the main content.
            GlobalFormSwitcher.Instance.SwitchTo<MainContent>(_baseViewModel);
        }

        /// <summary>
        /// Internal handler for the ClearCommand
        /// </summary>
        private void Clear(object obj)
        {
            // Clears all pages without checking for unsaved work.
            CapturedImages.Clear();
            InvokePropertyChanged("CanClearOrSave");
        }

        /// <summary>
        /// Determines whether the ClearMarkedCommand can be executed
        /// </summary>
        private bool CanClearMarked(object obj)
        {
            IList storedImages = obj as IList;
            // The parameter is the marked selection. A missing, non-list or empty parameter
            // disables the command.
            return storedImages != null && storedImages.Count > 0;
        }

        /// <summary>
        /// Internal handler for the ClearMarkedCommand
        /// </summary>
        private void ClearMarked(object obj)
        {
            IList storedImages = obj as IList;
            if (storedImages == null)
            {
                return;
            }

            // The marked items are copied first so the loop does not enumerate obj itself while
            // CapturedImages changes. An item that is not a ScanImageViewModel makes Cast throw.
            List<ScanImageViewModel> matchedScanImageViewModels = new List<ScanImageViewModel>((storedImages.Cast<ScanImageViewModel>().ToList()));
            foreach (ScanImageViewModel scanImage in matchedScanImageViewModels)
            {
                CapturedImages.Remove(scanImage);
            }
            InvokePropertyChanged("CanClearOrSave");
        }

        /// <summary>
        /// Determines whether the ReloadSourcesCommand can be executed.
        /// </summary>
        /// <param name="obj">The command parameter</param>
        private bool CanReloadSources(object obj)
        {
            // Enabled once the source manager is open (state 3 or higher).
            return _session != null && (_session.State > 2);
        }

        /// <summary>
        /// Internal handler for the ReloadSourceCommand
        /// </summary>
        private void ReloadScannerViewModel(object obj)
        {
            // A reload re-enumerates sources, resets the selection to the placeholder and disables
            // the combo box again.
            InitScannerViewModels();
        }


        /// <summary>
        /// Logs an overview about all found scan devices to the log file
        /// </summary>
        private void LogScannerViewModelOverview()
        {
            // Builds one text block, listing name, protocol and version per real scanner, and
            // passes it to G.log in a single call.
            string output = "\n--- Scan Device Overview Start ---\n";
            // More than one entry means at least one real scanner next to the placeholder.
            if (ScannerViewModels.Count > 1)
            {
                foreach (var scanner in ScannerViewModels.Where(x => !x.IsPlaceHolder))
                {
                    output += scanner.Name + ", ";
                    output += scanner.Protocol + ", ";
                    output += scanner.Version + "\n";
                }
            }
            else
            {
                output += "No scan devices found.\n";
            }
            output += "--- Scan Device Overview End --\n";
            G.log(output);
        }

        /// <summary>
        /// Determines whether the CaptureCommand can be executed.
        /// </summary>
        /// <param name="obj">The command parameter</param>
        private bool CanCapture(object obj)
        {
            // Capture needs an open but not yet enabled source, i.e. state 4.
            return _session != null && (_session.State == 4);
        }

        /// <summary>
        /// Internal handler for the CaptureCommand
        /// </summary>
        private void Capture(object obj)
        {
            // The state is checked again because Execute can be called without CanCapture.
            if (_session.State == 4)
            {
                // Shows the source's own UI, non-modal, owned by WindowHandle. Pages arrive later
                // through the DataTransferred event, not as a return value.
                _session.CurrentSource.Enable(SourceEnableMode.ShowUI, false, this.WindowHandle);
            }
        }

        /// <summary>
        /// Internal handler for the SaveCommand
        /// </summary>
        private void Save(object obj)
        {
            // A copy is passed because the save later removes items from CapturedImages.
            List<ScanImageViewModel> saveScanViewModels = new List<ScanImageViewModel>(this.CapturedImages);
            SaveScans(saveScanViewModels);
        }

        /// <summary>
        /// Determines whether the SaveMarkedCommand can be executed.
        /// </summary>
        /// <param name="obj">The command parameter</param>
        private bool CanSaveMarked(object obj)
        {
            IList storedImages = obj as IList;
            if (storedImages == null)
            {
                return false;
            }
            // Enabled when at least one marked page has no errors. SaveScanResult still refuses
            // the whole batch if any marked page has errors.
            List<ScanImageViewModel> storedScanImageViewModels = new List<ScanImageViewModel>((storedImages.Cast<ScanImageViewModel>().ToList()));
            if (storedScanImageViewModels != null && storedScanImageViewModels.Count > 0)
            {
                return storedScanImageViewModels.Any(x => !x.HasErrors());
            }
            return false;
        }

        /// <summary>
        /// Internal handler for the SaveMarkedCommand
        /// </summary>
        private void SaveMarked(object obj)
        {
            IList storedImages = obj as IList;
            if (storedImages == null)
            {
                return;
            }
            // The same as Save but limited to the marked pages; non-list parameters do nothing.
            List<ScanImageViewModel> scanImageViewModels = new List<ScanImageViewModel>((storedImages.Cast<ScanImageViewModel>().ToList()));
            SaveScans(scanImageViewModels);
        }

        /// <summary>
        /// Decides whether the current scans shoudl be saved as one document or every image seperate to the library.
        /// </summary>
        /// <param name="items">The items to save.</param>
        private void SaveScans(List<ScanImageViewModel> items)
        {
            // Combined output only for PDF; with JPG, SaveAsOneDocument is ignored and each page
            // becomes its own file.
            if (SaveAsOneDocument && SelectedFileFormat == ScanFileFormat.PDF)
            {
                SaveScanResultsAsPDF(items);
            }
            else
            {
                SaveScanResult(items);
            }
        }

        /// <summary>
        /// Saves the stored scans to the library as one document
        /// </summary>
        /// <param name="scanImageViewModels">The stored images</param>
        private void SaveScanResultsAsPDF(List<ScanImageViewModel> scanImageViewModels)
        {
            ScanMessageBoxPanel msgPanel = new ScanMessageBoxPanel();
            // The steps below run in the dialog callback, not before Show returns.
            EverDocIMessageBox.Show(msgPanel, MessageBoxButton.OKCancel, (result) =>
            {
                // Cancel or close ends the save silently and keeps the pages.
                if (result != MessageBoxResult.OK)
                {
                    return;
                }
                string scanTargetFileName = msgPanel.TextBox.Text.Trim();
                if (string.IsNullOrWhiteSpace(scanTargetFileName))
                {
                    // A blank name also ends the save without a retry prompt.
                    return;
                }

                // Any invalid file-name character, such as a path separator, shows a warning and
                // then re-opens this same dialog.
                if (scanTargetFileName.ToCharArray().Any(x => Path.GetInvalidFileNameChars().Contains(x)))
                {
                    G.log("Invalid filename entered. (" + scanTargetFileName + ")");
                    EverDocIMessageBox.Show(
                            C.L.InvalidFileName,
                            IMessageBoxImage.Warning,
                            MessageBoxButton.OK,
                            (a) =>
                            {
                                SaveScanResultsAsPDF(scanImageViewModels);
                            }
                        );
                    return;
                }

                // Any extension the user typed is dropped and the lowercase format name appended;
                // e.g. "scan.v2" and "scan.pdf" both become "scan.pdf" in the data source folder.
                string scanTargetFilePath = ZlpPathHelper.Combine(SelectedDataSourceViewModel.Folder, Path.GetFileNameWithoutExtension(scanTargetFileName) + "." + SelectedFileFormat.ToString().ToLower());
                // An existing file triggers an OK/Cancel prompt: OK overwrites, Cancel asks for a
                // name again.
                if (ZlpIOHelper.FileExists(scanTargetFilePath))
                {
                    G.log("Document with filename already exists. (" + scanTargetFilePath + ")");
                    EverDocIMessageBox.Show(
                            C.L.FileAlreadyExists,
                            IMessageBoxImage.Warning,
                            MessageBoxButton.OKCancel,
                            (overwriteResult) =>
                            {
                                if (overwriteResult == MessageBoxResult.Cancel)
                                {
                                    //to try again
                                    SaveScanResultsAsPDF(scanImageViewModels);
                                }
                                else
                                {
                                    CreateAndAddDocument(scanImageViewModels, scanTargetFilePath);
                                }
                            }
                        );
                    return;
                }
                CreateAndAddDocument(scanImageViewModels, scanTargetFilePath);
            });
        }

        /// <summary>
        /// Builds one PDF with a page per scan, writes it to targetFilePath, and adds it to the
        /// data source. The pages leave CapturedImages only if writing succeeded.
        /// </summary>
        private void CreateAndAddDocument(List<ScanImageViewModel> scanImageViewModels, string targetFilePath)
        {
            ShowProgressBar = true; // true looks like false in UI (see [ EverDocMainWindow ]), for better performance, because the UI will be locked by executing the saving mechanism.
            // The work runs on a thread-pool task. The continuation runs on the synchronization
            // context of the calling thread.
            Task.Factory.StartNew(() =>
            {
                if (SelectedDataSourceViewModel.IsEverDocLibrary)
                {
                    // The library's file system watcher is paused while the file is created and
                    // added, and restarted in the finally below.
                    App.EverDocBaseViewModel.EverdocLibrary.PauseFileSystemWatcher();
                }
                try
                {
                    // FileMode.Create overwrites the file the user confirmed above.
                    using (var fileStream = new FileStream(targetFilePath, FileMode.Create))
                    {
                        // Create a new PDF document
                        PdfDocument document = new PdfDocument();
                        // The PDF title is the file name of the target path.
                        document.Info.Title = ZlpPathHelper.GetFileNameFromFilePath(targetFilePath);

                        foreach (ScanImageViewModel storedImage in scanImageViewModels)
                        {
                            // Create an empty page
                            PdfPage page = document.AddPage();

                            // Fix Page to A4 Size
                            page.Size = PdfSharp.PageSize.A4;
                            // Each page is A4 portrait. Its size in points becomes the bounding
                            // box for scaling.
                            page.Orientation = PdfSharp.PageOrientation.Portrait;

                            // Get an XGraphics object for drawing
                            XGraphics gfx = XGraphics.FromPdfPage(page);

                            // Get Image from stream
                            XImage image = XImage.FromStream(new MemoryStream(storedImage.OriginalImageStream.ToArray()));

                            G.log("PDFImage Original: " + image.PixelHeight + " " + image.PixelWidth);

                            // Scale Image to Page BoundingBox
                            Point convertedSize = ConstrainVerbose(image.PixelWidth, image.PixelHeight, (int)page.Width.Point, (int)page.Height.Point);

                            G.log("PDFImage Scaled: " + convertedSize.Y + " " + convertedSize.X);

                            // Drawn at the top-left corner; any unused area is left at the right
                            // or bottom.
                            gfx.DrawImage(image, 0, 0, convertedSize.X, convertedSize.Y);
                        }

                        // This writes the file before it is offered to the data source below.
                        document.Save(fileStream, true);
                    }

                    // Failures while adding are passed to G.log and swallowed. The task then
                    // completes without error, and the pages are removed even though the add
                    // failed.
                    try
                    {
                        // Add the document to the selected data source
                        if (SelectedDataSourceViewModel.AddDocument(targetFilePath, _baseViewModel.SettingContentViewModel.OcrEmbeddedImages,false) == DocumentAddStatus.Success)
                        {
                            G.log("File '" + targetFilePath + "' successfully added to the library '" + App.EverDocBaseViewModel.EverdocLibrary.Name + "'");
                        }
                    }
                    catch (Exception ex)
                    {
                        G.log("Exception while adding document after scan");
                        G.log(ex);
                    }
                }
                finally
                {
                    // The watcher is restarted in finally so that a failed PDF write or
                    // AddDocument does not leave it paused.
                    if (SelectedDataSourceViewModel.IsEverDocLibrary)
                    {
                        App.EverDocBaseViewModel.EverdocLibrary.StartFileSystemWatcher();
                    }
                }
            }).ContinueWith(a =>
            {
                // Runs after success or failure, so the progress flag is always reset.
                ShowProgressBar = false;
                if (a.Exception != null)
                {
                    // The document was not written: the scans stay for another try.
                    G.log("Exception while saving scans as one document");
                    G.log(a.Exception);
                    return;
                }
                // Only the pages of this save are removed; pages captured in the meantime stay.
                RemoveStoredImages(scanImageViewModels);
                ShowNewDocumentDialog(targetFilePath);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Saves the stored scans to the library seperately
        /// </summary>
        /// <param name="scanImageViewModels">The stored images</param>
        private void SaveScanResult(List<ScanImageViewModel> scanImageViewModels)
        {
            // If there are stored items with an error skip the saving process
            if (scanImageViewModels.Any(x => x.HasErrors()))
            {
                return;
            }

            ShowProgressBar = true; // true looks like false in UI (see [ EverDocMainWindow ]), for better performance, because the UI will be locked by executing the saving mechanism.
            // Filled on the worker task and read in the continuation after the task has finished.
            List<ScanImageViewModel> savedImages = new List<ScanImageViewModel>();
            Task.Factory.StartNew(() =>
            {
                if (SelectedDataSourceViewModel.IsEverDocLibrary)
                {
                    App.EverDocBaseViewModel.EverdocLibrary.PauseFileSystemWatcher();
                }
                try
                {
                    foreach (ScanImageViewModel storedImage in scanImageViewModels)
                    {
                        // Each name comes from the page's FileName plus the lowercase format; an
                        // existing file is replaced without a prompt.
                        string fullFilePath = ZlpPathHelper.Combine(SelectedDataSourceViewModel.Folder, storedImage.FileName + "." + SelectedFileFormat.ToString().ToLower());
                        // FileMode.Create truncates an existing file, so no trailing bytes of a longer
                        // one survive after the new data.
                        using (var fileStream = new FileStream(fullFilePath, FileMode.Create))
                        {
                            switch (SelectedFileFormat)
                            {
                                case ScanFileFormat.JPG:
                                    // JPG output re-encodes a frame decoded from the original
                                    // stream.
                                    JpegBitmapEncoder encoder = new JpegBitmapEncoder(); // Used to create MS Image from stream
                                    BitmapFrame bFrame = BitmapFrame.Create(storedImage.OriginalImageStream);
                                    encoder.Frames.Add(bFrame);
                                    encoder.Save(fileStream);
                                    break;

                                // PDF output uses the same page setup and scaling as
                                // CreateAndAddDocument, but with one page per file.
                                case ScanFileFormat.PDF:

                                    // Create a new PDF document
                                    PdfDocument document = new PdfDocument();
                                    document.Info.Title = storedImage.FileName;

                                    // Create an empty page
                                    PdfPage page = document.AddPage();

                                    // Fix Page to A4 Size
                                    page.Size = PdfSharp.PageSize.A4;
                                    page.Orientation = PdfSharp.PageOrientation.Portrait;

                                    // Get an XGraphics object for drawing
                                    XGraphics gfx = XGraphics.FromPdfPage(page);

                                    // Get Image from stream
                                    XImage image = XImage.FromStream(new MemoryStream(storedImage.OriginalImageStream.ToArray()));

                                    G.log("PDFImage Original: " + image.PixelHeight + " " + image.PixelWidth);

                                    // Scale Image to Page BoundingBox
                                    Point convertedSize = ConstrainVerbose(image.PixelWidth, image.PixelHeight, (int)page.Width.Point, (int)page.Height.Point);

                                    G.log("PDFImage Scaled: " + convertedSize.Y + " " + convertedSize.X);

                                    gfx.DrawImage(image, 0, 0, convertedSize.X, convertedSize.Y);

                                    // Save the document...
                                    document.Save(fileStream, true);
                                    break;
                            }
                        }

                        // Stays -1 if AddProgressText throws, and that value is still passed to
                        // RemoveProgressText below.
                        int progressId = -1;
                        try
                        {
                            progressId = App.EverDocBaseViewModel.AddProgressText(string.Format(AbSettings.G.Language.GetEntry("EverDocAddingDocument"), storedImage.FileName + "." + SelectedFileFormat.ToString().ToLower(), SelectedDataSourceViewModel.Name), EverDocBaseViewModel.Priority.FileScan); // Progress Text
                            // Add failures are passed to G.log and swallowed, so the page still
                            // counts as saved.
                            if (SelectedDataSourceViewModel.AddDocument(fullFilePath, _baseViewModel.SettingContentViewModel.OcrEmbeddedImages,false) == DocumentAddStatus.Success)
                            {
                                G.log("File '" + fullFilePath + "' successfully added to the library '" + App.EverDocBaseViewModel.EverdocLibrary.Name + "'");
                            }
                        }
                        catch (Exception ex)
                        {
                            G.log("Exception while adding document after scan");
                            G.log(ex);
                        }

                        App.EverDocBaseViewModel.RemoveProgressText(progressId);
                        // A page is recorded only after its file was written, so pages after a
                        // write failure stay for retry.
                        savedImages.Add(storedImage);
                    }
                }
                finally
                {
                    // Restarted also when writing a file throws and ends the loop.
                    if (SelectedDataSourceViewModel.IsEverDocLibrary)
                    {
                        App.EverDocBaseViewModel.EverdocLibrary.StartFileSystemWatcher();
                    }
                }
            }).ContinueWith(a =>
            {
                ShowProgressBar = false;
                // Runs before the exception check, so pages that reached the list are removed even
                // after a later failure.
                RemoveStoredImages(savedImages);
                if (a.Exception != null)
                {
                    // The scans not written stay for another try.
                    G.log("Exception while saving scans");
                    G.log(a.Exception);
                    return;
                }
                // The count of the requested batch decides the prompt: one page offers to open it,
                // several offer to show the data source.
                if (scanImageViewModels.Count == 1)
                {
                    ShowNewDocumentDialog(ZlpPathHelper.Combine(SelectedDataSourceViewModel.Folder, scanImageViewModels[0].FileName + "." + SelectedFileFormat.ToString().ToLower()));
                }
                else
                {
                    EverDocIMessageBox.Show(
                        new GoToDataSourceMessageBoxPanel(),
                        MessageBoxButton.YesNo, (result) =>
                        {
                            if (result == MessageBoxResult.Yes)
                            {
                                // On Yes the view switches to the main content and shows the data
                                // source the pages were saved to.
                                GlobalFormSwitcher.Instance.SwitchTo<MainContent>(_baseViewModel);
                                _baseViewModel.MainContentViewModel.ShowDataSourceByGuid(SelectedDataSourceViewModel.Guid);
                            }
                        }
                   );
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Asks whether to open the new document and, on Yes, looks it up in the data source's
        /// Files by exact, case-sensitive path.
        /// </summary>
        private void ShowNewDocumentDialog(string targetFilePath)
        {
            EverDocIMessageBox.Show(C.L.EverDocMainContentShowDocument, IMessageBoxImage.Question, MessageBoxButton.YesNo,
                (result) =>
                {
                    if (result == MessageBoxResult.Yes)
                    {
                        // FirstOrDefault gives null when the data source has not listed the file
                        // yet, and that null is passed on.
                        DocumentViewModel document = SelectedDataSourceViewModel.Files.FirstOrDefault(x => x.FullFilePath.Equals(targetFilePath));
                        App.EverDocBaseViewModel.ShowDetailContent(document);
                    }
                }
            );
        }

        /// <summary>
        /// Removing an item no longer in CapturedImages has no effect, so repeated or partial lists
        /// are harmless.
        /// </summary>
        private void RemoveStoredImages(List<ScanImageViewModel> scanImageViewModels)
        {
            foreach (ScanImageViewModel item in scanImageViewModels)
            {
                CapturedImages.Remove(item);
            }
            InvokePropertyChanged("CanClearOrSave");
        }

        /// <summary>
        /// Scales an image into a box keeping its aspect ratio, and only shrinks it. E.g. box
        /// 600x800 (ratio 0.75): image 1200x1000 (ratio 1.2) gives 600x500, image 1000x2000 (ratio
        /// 0.5) gives 400x800, and image 300x200 stays 300x200.
        /// </summary>
        private Point ConstrainVerbose(int imageWidth, int imageHeight, int maxWidth, int maxHeight)
        {
            float boxRatio = (float)maxWidth / maxHeight;
            float imageRatio = (float)imageWidth / imageHeight;

            // A box no wider in ratio than the image means width is the limit, but only if the
            // image is wider than the box.
            if ((boxRatio <= imageRatio) && (imageWidth > maxWidth))
            {
                return new Point(maxWidth, Math.Min(maxHeight, maxWidth / imageRatio));
            }
            else if ((boxRatio > imageRatio) && (imageHeight > maxHeight))
            {
                return new Point(Math.Min(maxWidth, maxHeight * imageRatio), maxHeight);
            }
            return new Point(imageWidth, imageHeight);
        }

        /// <summary>
        /// Internal handler for the CallOkButtonCommand
        /// </summary>
        /// <param name="obj"></param>
        private void CallOkButton(object obj)
        {
            // The parameter must be the message box itself; any other value is ignored.
            EverDocIMessageBox msgBox = obj as EverDocIMessageBox;
            // Raising Click on button1 runs the same handler as pressing the button.
            msgBox?.button1.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        #endregion

        #region Events

        /// <summary>
        /// Forces WPF to re-query CanExecute so Capture becomes available again once the source
        /// leaves the enabled state.
        /// </summary>
        private static void _session_SourceDisabled(object sender, EventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Shows the error on the application dispatcher, because the event can arrive off the UI
        /// thread.
        /// </summary>
        private static void _session_TransferError(object sender, TransferErrorEventArgs e)
        {
            G.log("Scan Transfer Error");
            if (e.Exception != null)
            {
                G.log(e.Exception);
            }
            Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate
            {
                EverDocIMessageBox.Show(C.L.ScannerError2);
            });
        }

        /// <summary>
        /// Only for file transfer mode: it sets the output file before each transfer starts.
        /// </summary>
        void _session_TransferReady(object sender, TransferReadyEventArgs e)
        {
            // The source's supported file formats are read before the transfer mode is checked.
            var formats = _session.CurrentSource.Capabilities.ICapImageFileFormat.GetValues();

            // set xfer setup for file
            var xferMech = _session.CurrentSource.Capabilities.ICapXferMech.GetCurrent();

            if (xferMech == XferMech.File)
            {
                // PDF is used when the source supports it, otherwise JPEG 2000.
                var ff = formats.Contains(FileFormat.Pdf) ? FileFormat.Pdf : FileFormat.Jp2;

                var tempFileSetup = new TWSetupFileXfer
                {
                    Format = ff,
                    FileName = GetUniqueName(ZlpPathHelper.GetTempFilePath(), "twain-test", "." + ff)
                };

                _session.CurrentSource.DGControl.SetupFileXfer.Set(tempFileSetup);
            }
        }

        /// <summary>
        /// Returns the first free path. E.g. if "twain-test.Pdf" and "twain-test (1).Pdf" exist, it
        /// tries "twain-test (2).Pdf" next.
        /// </summary>
        static string GetUniqueName(string dir, string name, string ext)
        {
            var nf = ZlpPathHelper.Combine(dir, name + ext);

            var i = 1;
            while (ZlpIOHelper.FileExists(nf))
            {
                nf = ZlpPathHelper.Combine(dir, string.Format("{0} ({1}){2}", name, i++, ext));
            }

            return nf;
        }

        void _session_DataTransferred(object sender, DataTransferredEventArgs e)
        {
            // Only transfers with native data reach CapturedImages; a zero pointer is ignored.
            if (e.NativeData != IntPtr.Zero)
            {
                // The thumbnail disposes the native stream it reads, so a fresh stream is fetched
                // below for the full image.
                System.Windows.Media.ImageSource image = GenerateThumbnail(e);
                if (image != null)
                {
                    // Needed for 2 seperate result image and thumbnail views
                    MemoryStream imageStream = new MemoryStream();
                    // The full-size copy becomes OriginalImageStream, which later feeds both the
                    // JPG encoder and PDF drawing.
                    e.GetNativeImageStream().CopyTo(imageStream);

                    // Adding to CapturedImages is marshalled onto the application dispatcher.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        CapturedImages.Add(new ScanImageViewModel(this, imageStream, image));
                    }));
                }
            }
        }

        // Create a static thumbnail from scan result
        static ImageSource GenerateThumbnail(DataTransferredEventArgs e)
        {
            // Stays null for memory transfers and for native transfers without a stream.
            // _session_DataTransferred then drops the page.
            BitmapSource thumb = null;
            switch (e.TransferType)
            {
                case XferMech.Native:
                    using (System.IO.Stream s = e.GetNativeImageStream())
                    {
                        if (s != null)
                        {
                            // The native image is converted to a WPF bitmap with the arguments 300
                            // and 0.
                            thumb = s.ConvertToWpfBitmap(300, 0);
                        }
                    }
                    break;
                case XferMech.File:
                    thumb = new BitmapImage(new Uri(e.FileDataPath));
                    // Freezing lets the bitmap be used from a thread other than the one that
                    // created it.
                    if (thumb.CanFreeze) thumb.Freeze();
                    break;
                case XferMech.Memory:
                    break;
            }
            return thumb;
        }


        #endregion

        #region Public methods

        /// <summary>
        /// Closes an open source before the session, reversing the order used when they were
        /// opened. It does nothing when the session was never created.
        /// </summary>
        internal void CloseDown()
        {
            if (_session == null)
                return;
            if (_session.State == 4)
            {
                _session.CurrentSource.Close();
            }
            _session.Close();
        }
        #endregion        
    }
}
