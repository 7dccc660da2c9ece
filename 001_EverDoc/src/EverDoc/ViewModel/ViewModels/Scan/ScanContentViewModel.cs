/*
 * Drives the scan screen from the device list to saved documents. ReloadScannerViewModels fills
 * the scanner list on request or on an UpdateAvailableScanners message. Capture asks the scanner
 * service for JPEG pages and adds each readable one, with a thumbnail, to CapturedImages.
 * SaveScans writes either one combined PDF named in a dialog or one file per page. The files are
 * written on a background task while the data source's file watcher is paused, and each is handed
 * to the data source service. The continuation runs on the UI context; it removes the saved pages,
 * deletes their image files and offers to show the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AbCommons.Commands;
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EverDoc.Model.Enums;
using EverDoc.Model.Messages;
using EverDoc.Services;
using EverDoc.View.Controls.InternalMessageBox;
using EverDocCommons.Model;
using EverDocCommons.Model.Enums;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using ZetaLongPaths;

namespace EverDoc.ViewModel.ViewModels.Scan
{
    /// <summary>
    /// View model of the scan view: lists the scanners, scans pages through the scanner service
    /// (WIA, or the 32-bit TWAIN bridge, which hands back one image file per page), and saves the
    /// pages into a data source as one PDF or as separate files.
    /// </summary>
    public sealed class ScanContentViewModel : EverDocBaseViewModel
    {
        #region Members

        private readonly ILanguage _language;
        private readonly AppSettings _appSettings;
        private readonly EverDocViewModel _everDocViewModel;
        private readonly MainContentViewModel _mainContentViewModel;
        private readonly ScannerService _scannerService;
        private readonly DataSourceService _dataSourceService;

        /// <summary>
        /// Combines the pages into one PDF; the flag only takes effect when the format is PDF (see
        /// SaveScans).
        /// </summary>
        private bool _saveAsOneDocument;
        private ScannerViewModel _selectedScannerViewModel;
        private DataSourceViewModel _selectedDataSourceViewModel;
        /// <summary>
        /// False while the list loads, after a failed load and when no scanner was found.
        /// </summary>
        private bool _scannerViewModelComboboxEnabled;
        private bool _showProgressBar;
        private double _thumbSize = 150; // default thumbnail size

        #endregion

        #region Commands

        public ICommand BackCommand { get; }
        public ICommand CaptureCommand { get; }
        public ICommand ClearCommand { get; }
        public ICommand ClearMarkedCommand { get; }
        public ICommand ReloadSourcesCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand SaveMarkedCommand { get; }
        public ICommand CallOkButtonCommand { get; }

        #endregion

        #region Properties

        /// <summary>
        /// After every reload, entry 0 is a placeholder, followed by the real devices.
        /// </summary>
        public ObservableCollection<ScannerViewModel> ScannerViewModels { get; } = new ObservableCollection<ScannerViewModel>();
        public ObservableCollection<ScanImageViewModel> CapturedImages { get; } = new ObservableCollection<ScanImageViewModel>();

        /// <summary>
        /// Bounds for ThumbnailSize. MaxThumbnailSize is also the decode width of every thumbnail.
        /// </summary>
        public double MinThumbnailSize => 50;

        public double MaxThumbnailSize => 300;

        public bool SaveAsOneDocument
        {
            get => _saveAsOneDocument;
            set
            {
                SetProperty(ref _saveAsOneDocument, value);
                // CanClearOrSave depends on this flag, so its binding is refreshed too.
                InvokePropertyChanged(nameof(CanClearOrSave));
            }
        }

        /// <summary>
        /// False for the placeholder entry and while the scanner service is busy; the service's
        /// IsBusyChanged event re-raises it.
        /// </summary>
        public bool ReadyForScan => SelectedScannerViewModel != null && !SelectedScannerViewModel.IsPlaceHolder && !_scannerService.IsBusy;

        /// <summary>
        /// False with no pages. With 3 pages that all have errors, saving is allowed only when
        /// combining; otherwise one valid page is enough.
        /// </summary>
        public bool CanClearOrSave => CapturedImages.Count > 0 && (SaveAsOneDocument || CapturedImages.Any(x => !x.HasErrors()));

        /// <summary>
        /// The main window's handle; the scanner's own dialog is shown over it.
        /// </summary>
        public IntPtr WindowHandle { get; set; }

        public ScannerViewModel SelectedScannerViewModel
        {
            get => _selectedScannerViewModel;
            set
            {
                SetProperty(ref _selectedScannerViewModel, value);
                // ReadyForScan reads the selection, so it is raised after every change.
                InvokePropertyChanged(nameof(ReadyForScan));
            }
        }

        public DataSourceViewModel SelectedDataSourceViewModel
        {
            get
            {
                // Lazily defaults to the library data source.
                if (_selectedDataSourceViewModel == null)
                {
                    _selectedDataSourceViewModel = _everDocViewModel.EverDocLibrary;
                }
                return _selectedDataSourceViewModel;
            }
            set => SetProperty(ref _selectedDataSourceViewModel, value);
        }

        public double ThumbnailSize
        {
            get => _thumbSize;
            // Clamped to 50..300: 400 is stored as 300, and 20 as 50.
            set => SetProperty(ref _thumbSize, Math.Max(MinThumbnailSize, Math.Min(MaxThumbnailSize, value)));
        }

        /// <summary>
        /// The format choice is kept in the settings, so the next start restores it.
        /// </summary>
        public ScanFileFormat SelectedFileFormat
        {
            get => _appSettings.SelectedFileFormat;
            set
            {
                // An unchanged value skips the settings write and the re-validation.
                if (_appSettings.SelectedFileFormat != value)
                {
                    _appSettings.SelectedFileFormat = value;
                    _appSettings.Save();
                    InvokePropertyChanged(nameof(SelectedFileFormat));
                    // Every captured page runs its validation again after the format changes.
                    foreach (var image in CapturedImages)
                    {
                        image.TriggerValidation();
                    }
                }
            }
        }

        public bool ScannerViewModelComboboxEnabled
        {
            get => _scannerViewModelComboboxEnabled;
            set => SetProperty(ref _scannerViewModelComboboxEnabled, value);
        }

        public bool ShowProgressBar
        {
            get => _showProgressBar;
            set => SetProperty(ref _showProgressBar, value);
        }

        #endregion

        #region Constructor

        public ScanContentViewModel(IAbLog log, IMessageHub messageHub, ILanguage language, AppSettings appSettings, EverDocViewModel everDocViewModel,
            MainContentViewModel mainContentViewModel, ScannerService scannerService, DataSourceService dataSourceService)
            : base(log, messageHub)
        {
            _language = language;
            _appSettings = appSettings;
            _everDocViewModel = everDocViewModel;
            _mainContentViewModel = mainContentViewModel;
            _scannerService = scannerService;
            _dataSourceService = dataSourceService;
            // Keeps ReadyForScan current when the service starts or finishes work.
            _scannerService.IsBusyChanged += (s, e) => InvokePropertyChanged(nameof(ReadyForScan));

            BackCommand = new RelayCommand(Back);
            // Async lambdas, so the UI thread is not blocked while the scan or reload is awaited.
            CaptureCommand = new RelayCommand(async _ => await Capture(), _ => ReadyForScan);
            ClearCommand = new RelayCommand(Clear);
            // For the "marked" commands, the parameter is the view's list of selected pages.
            ClearMarkedCommand = new RelayCommand(ClearMarked, CanClearMarked);
            ReloadSourcesCommand = new RelayCommand(async _ => await ReloadScannerViewModels(true), _ => !_scannerService.IsBusy);
            SaveCommand = new RelayCommand(Save);
            SaveMarkedCommand = new RelayCommand(SaveMarked, CanSaveMarked);
            CallOkButtonCommand = new RelayCommand(CallOkButton);
        }

        /// <summary>
        /// A changed favourite or a restarted TWAIN bridge (new device ids) asks for a fresh list.
        /// </summary>
        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();
            _messageHub.Subscribe<UpdateAvailableScanners>(async msg => await ReloadScannerViewModels(msg.ForceRefresh));
        }

        #endregion

        #region Scanners

        /// <summary>
        /// Lists the scanners, favourites first, behind a placeholder entry that asks to choose one
        /// (or says that there is none).
        /// </summary>
        private async Task ReloadScannerViewModels(bool forceRefresh)
        {
            // Disabled during the load. It is only re-enabled inside the try block, so after a
            // failure it stays disabled.
            ScannerViewModelComboboxEnabled = false;
            try
            {
                var scanners = (await _scannerService.GetScanners(forceRefresh)).ToList();
                // A missing favourites list counts as empty.
                var favorites = new HashSet<string>(_appSettings.FavoriteScanners ?? Enumerable.Empty<string>());
                var scannerViewModels = scanners.Select(si => new ScannerViewModel(si)).ToList();
                foreach (var svm in scannerViewModels)
                {
                    svm.IsFavorite = favorites.Contains(svm.PermanentId);
                }

                // Read before Clear, so the old choice can be found again in the rebuilt list.
                var previous = SelectedScannerViewModel?.PermanentId;
                ScannerViewModels.Clear();
                // The placeholder always goes in first, saying "no scanner" or "select scanner"
                // depending on the count, so index 0 used below always exists.
                ScannerViewModels.Add(new ScannerViewModel(_language.GetTranslation(scannerViewModels.Count == 0 ? "EverDoc.ScanDialog.NoScanner" : "EverDoc.ScanDialog.SelectScanner")));
                // Favourites come first, then the rest, ordered by display name.
                foreach (var svm in scannerViewModels.OrderByDescending(svm => svm.IsFavorite).ThenBy(svm => svm.DisplayName))
                {
                    ScannerViewModels.Add(svm);
                }

                // Selection falls back in this order: the previous device if its permanent id is
                // still listed, else the first favourite, else the placeholder.
                SelectedScannerViewModel = ScannerViewModels.FirstOrDefault(svm => !svm.IsPlaceHolder && svm.PermanentId == previous)
                                           ?? ScannerViewModels.FirstOrDefault(svm => svm.IsFavorite)
                                           ?? ScannerViewModels[0];
                LogScannerViewModelOverview();
                // The list is enabled only when at least one real device was found.
                ScannerViewModelComboboxEnabled = scannerViewModels.Count > 0;
            }
            catch (Exception ex)
            {
                _log?.Error("Error while listing scanners", ex);
            }
        }

        private void LogScannerViewModelOverview()
        {
            string output = "\n--- Scan Device Overview Start ---\n";
            // Lists the real devices only, one line each with name, driver type and version.
            var scanners = ScannerViewModels.Where(x => !x.IsPlaceHolder).ToList();
            output += scanners.Count > 0
                ? string.Concat(scanners.Select(scanner => scanner.Name + ", " + scanner.DriverType + ", " + scanner.Version + "\n"))
                : "No scan devices found.\n";
            output += "--- Scan Device Overview End --\n";
            _log?.Info(output);
        }

        /// <summary>
        /// Scans with the selected scanner's dialog; each page comes back as an image file and is
        /// shown with a thumbnail.
        /// </summary>
        private async Task Capture()
        {
            _log?.Info("<CaptureCommand>");
            var scanner = SelectedScannerViewModel;
            // The ShowDialog message brackets the scan and is reset in finally, even when scanning
            // throws.
            _messageHub.Publish(new ShowDialog(Dialog.Other, true));
            try
            {
                // Pages are always requested as JPEG; the chosen save format matters only when
                // saving.
                var pages = await _scannerService.ScanPages(scanner.ScannerInfo, WindowHandle, null, ScanFileFormat.JPEG);
                foreach (var page in pages)
                {
                    var thumbnail = GenerateThumbnail(page);
                    // A page whose image cannot be read gets no thumbnail and is not listed.
                    if (thumbnail != null)
                    {
                        CapturedImages.Add(new ScanImageViewModel(_log, this, page, thumbnail));
                    }
                }
            }
            catch (Exception ex)
            {
                _log?.Error("Error while scanning", ex);
            }
            finally
            {
                _messageHub.Publish(new ShowDialog(Dialog.Other, false));
                // Recomputed once, after all pages were added or the scan failed.
                InvokePropertyChanged(nameof(CanClearOrSave));
            }
        }

        /// <summary>
        /// A thumbnail 300 wide (the largest thumbnail size), decoded at once so the file stays
        /// free and frozen so any thread may show it.
        /// </summary>
        private ImageSource GenerateThumbnail(string imagePath)
        {
            try
            {
                var thumb = new BitmapImage();
                thumb.BeginInit();
                // OnLoad reads the whole file during EndInit. The image file is therefore not held
                // open, and RemoveStoredImages can delete it later.
                thumb.CacheOption = BitmapCacheOption.OnLoad;
                // Only the width is set, so the decoded height follows the image's aspect ratio.
                thumb.DecodePixelWidth = (int)MaxThumbnailSize;
                thumb.UriSource = new Uri(imagePath);
                thumb.EndInit();
                thumb.Freeze();
                return thumb;
            }
            catch (Exception ex)
            {
                _log?.Error($"Error while reading scanned page '{imagePath}'", ex);
                // Null tells Capture to skip the page.
                return null;
            }
        }

        #endregion

        #region Command action methods

        private void Back(object obj)
        {
            _messageHub.Publish(new SwitchView(Model.ViewNames.MainView, ViewContainer.MainWindow));
        }

        private void Clear(object obj)
        {
            // Passes a copy, because RemoveStoredImages removes items from CapturedImages while it
            // loops.
            RemoveStoredImages(CapturedImages.ToList());
        }

        private static bool CanClearMarked(object obj)
        {
            return obj is IList storedImages && storedImages.Count > 0;
        }

        private void ClearMarked(object obj)
        {
            if (obj is IList storedImages)
            {
                // The selection is copied first, as it may be the view's live selection.
                RemoveStoredImages(storedImages.Cast<ScanImageViewModel>().ToList());
            }
        }

        private void Save(object obj)
        {
            SaveScans(CapturedImages.ToList());
        }

        private static bool CanSaveMarked(object obj)
        {
            // Enabled when one marked page is valid. SaveScanResult still returns without saving
            // if any page in the list has errors; when combining into one PDF, that check does not
            // apply.
            return obj is IList storedImages && storedImages.Cast<ScanImageViewModel>().Any(x => !x.HasErrors());
        }

        private void SaveMarked(object obj)
        {
            if (obj is IList storedImages)
            {
                SaveScans(storedImages.Cast<ScanImageViewModel>().ToList());
            }
        }

        /// <summary>
        /// One combined file is made only for PDF; JPG pages are always saved one by one.
        /// </summary>
        private void SaveScans(List<ScanImageViewModel> items)
        {
            // With JPEG selected, the combine option is ignored.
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
        /// Asks for the name of the combined document; a bad name or an existing file leads back
        /// to the question (or, for an existing file, to overwriting it).
        /// </summary>
        private void SaveScanResultsAsPDF(List<ScanImageViewModel> scanImageViewModels)
        {
            ScanMessageBoxPanel msgPanel = new ScanMessageBoxPanel();
            // Everything below runs in the callback, once the user has answered the box.
            EverDocIMessageBox.Show(msgPanel, MessageBoxButton.OKCancel, result =>
            {
                if (result != MessageBoxResult.OK)
                {
                    return;
                }

                string scanTargetFileName = msgPanel.TextBox.Text.Trim();
                // An empty name ends the flow without saving.
                if (string.IsNullOrWhiteSpace(scanTargetFileName))
                {
                    return;
                }

                // A name containing any character the platform forbids in file names shows a
                // warning. After that, the name dialog opens again with the same pages.
                if (scanTargetFileName.ToCharArray().Any(x => Path.GetInvalidFileNameChars().Contains(x)))
                {
                    _log?.Info("Invalid filename entered. (" + scanTargetFileName + ")");
                    EverDocIMessageBox.Show(_language.GetTranslation("EverDoc.IllegalCharactersInFileName"), IMessageBoxImage.Warning, MessageBoxButton.OK,
                        _ => SaveScanResultsAsPDF(scanImageViewModels));
                    return;
                }

                // With PDF selected, a typed extension is dropped and the format's own is added:
                // 'report.pdf' and 'report' both give '<folder>\report.pdf'.
                string scanTargetFilePath = GetTargetFilePath(Path.GetFileNameWithoutExtension(scanTargetFileName));
                if (ZlpIOHelper.FileExists(scanTargetFilePath))
                {
                    _log?.Info("Document with filename already exists. (" + scanTargetFilePath + ")");
                    EverDocIMessageBox.Show(_language.GetTranslation("EverDoc.DetailContent.FileAlreadyExists"), IMessageBoxImage.Warning, MessageBoxButton.OKCancel,
                        overwriteResult =>
                        {
                            // Cancel returns to the name dialog; OK overwrites the existing file.
                            if (overwriteResult == MessageBoxResult.Cancel)
                            {
                                SaveScanResultsAsPDF(scanImageViewModels);
                            }
                            else
                            {
                                CreateAndAddDocument(scanImageViewModels, scanTargetFilePath);
                            }
                        });
                    return;
                }

                CreateAndAddDocument(scanImageViewModels, scanTargetFilePath);
            });
        }

        /// <summary>
        /// The extension is the format's name in lower case, as the page names are validated.
        /// </summary>
        private string GetTargetFilePath(string fileName)
        {
            // The enum name is lower-cased: PDF gives '.pdf' and JPEG gives '.jpeg'. The name
            // 'scan1' in 'D:\Docs' becomes 'D:\Docs\scan1.pdf' with PDF selected.
            return ZlpPathHelper.Combine(SelectedDataSourceViewModel.Folder, fileName + "." + SelectedFileFormat.ToString().ToLower());
        }

        private void CreateAndAddDocument(List<ScanImageViewModel> scanImageViewModels, string targetFilePath)
        {
            ShowProgressBar = true;
            // Read on the UI thread, so the task and the continuation use the data source chosen
            // when saving started.
            var dataSourceViewModel = SelectedDataSourceViewModel;
            Task.Factory.StartNew(() =>
            {
                // The watcher is paused while the file is written and added, and resumed in
                // finally even if writing throws.
                _messageHub.Publish(new StopFileSystemWatcher(dataSourceViewModel));
                try
                {
                    WritePdf(scanImageViewModels.Select(x => x.OriginalFilePath), targetFilePath);
                    AddDocument(dataSourceViewModel, targetFilePath);
                }
                finally
                {
                    _messageHub.Publish(new StartFileSystemWatcher(dataSourceViewModel));
                }
            }).ContinueWith(a =>
            {
                // This continuation runs on the calling UI thread's synchronisation context, so
                // view-bound properties and collections can be changed here.
                ShowProgressBar = false;
                if (a.Exception != null)
                {
                    // The document was not written: the pages stay for another try.
                    _log?.Error("Error while saving scanned pages as one document", a.Exception);
                    return;
                }

                // Pages are removed, and their files deleted, only after the PDF was written.
                RemoveStoredImages(scanImageViewModels);
                ShowNewDocumentDialog(dataSourceViewModel, targetFilePath);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Saves each page as its own document named after the page.
        /// </summary>
        private void SaveScanResult(List<ScanImageViewModel> scanImageViewModels)
        {
            // All or nothing: an empty list, or any page with errors, cancels the whole save.
            if (scanImageViewModels.Count == 0 || scanImageViewModels.Any(x => x.HasErrors()))
            {
                return;
            }

            ShowProgressBar = true;
            var dataSourceViewModel = SelectedDataSourceViewModel;
            var fileFormat = SelectedFileFormat;
            // Paths are fixed up front from each page's own name, so page i is always written to
            // targetFilePaths[i].
            var targetFilePaths = scanImageViewModels.Select(x => GetTargetFilePath(x.FileName)).ToList();
            // Filled by the worker as each page is done. If page 3 of 5 fails, pages 1 and 2 are
            // in it and get removed, while pages 3 to 5 stay.
            var savedImages = new List<ScanImageViewModel>();
            Task.Factory.StartNew(() =>
            {
                _messageHub.Publish(new StopFileSystemWatcher(dataSourceViewModel));
                try
                {
                    for (int i = 0; i < scanImageViewModels.Count; i++)
                    {
                        if (fileFormat == ScanFileFormat.PDF)
                        {
                            WritePdf(new[] { scanImageViewModels[i].OriginalFilePath }, targetFilePaths[i]);
                        }
                        else
                        {
                            // The pages come as JPEG files already.
                            ZlpIOHelper.CopyFile(scanImageViewModels[i].OriginalFilePath, targetFilePaths[i], true);
                        }

                        // AddDocument catches its own exceptions. A page therefore counts as saved
                        // once its file is written, even if adding it to the data source failed.
                        AddDocument(dataSourceViewModel, targetFilePaths[i]);
                        savedImages.Add(scanImageViewModels[i]);
                    }
                }
                finally
                {
                    _messageHub.Publish(new StartFileSystemWatcher(dataSourceViewModel));
                }
            }).ContinueWith(a =>
            {
                ShowProgressBar = false;
                // Runs before the fault check, so pages saved before a failure are removed either
                // way.
                RemoveStoredImages(savedImages);
                if (a.Exception != null)
                {
                    // The pages not written stay for another try.
                    _log?.Error("Error while saving scanned pages", a.Exception);
                    return;
                }

                // One file: offer to open it. Several files: offer to switch to the main view
                // showing the data source.
                if (targetFilePaths.Count == 1)
                {
                    ShowNewDocumentDialog(dataSourceViewModel, targetFilePaths[0]);
                }
                else
                {
                    EverDocIMessageBox.Show(new GoToDataSourceMessageBoxPanel(), MessageBoxButton.YesNo, result =>
                    {
                        if (result == MessageBoxResult.Yes)
                        {
                            _messageHub.Publish(new SwitchView(Model.ViewNames.MainView, ViewContainer.MainWindow));
                            _mainContentViewModel.ShowDataSourceByGuid(dataSourceViewModel.Guid);
                        }
                    });
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void AddDocument(DataSourceViewModel dataSourceViewModel, string filePath)
        {
            // A fresh id pairs this progress text with its removal in finally.
            var id = Guid.NewGuid().ToString();
            _messageHub.Publish(new UpdateProgressText(id, string.Format(_language.GetTranslation("EverDoc.AddingDocument"), ZlpPathHelper.GetFileNameFromFilePath(filePath), dataSourceViewModel.Name), ProgressBarPriority.FileScan));
            try
            {
                // Any status other than success is not logged. Exceptions are logged and
                // swallowed, so the caller carries on.
                if (_dataSourceService.AddDocument(filePath, dataSourceViewModel.DataSource, null, true, false) == DocumentAddStatus.Success)
                {
                    _log?.Info("File '" + filePath + "' successfully added to the data source '" + dataSourceViewModel.Name + "'");
                }
            }
            catch (Exception ex)
            {
                _log?.Error("Exception while adding document after scan", ex);
            }
            finally
            {
                _messageHub.Publish(new RemoveProgressText(id));
            }
        }

        /// <summary>
        /// Writes the page images as one A4 portrait PDF, each image scaled into its page.
        /// </summary>
        internal static void WritePdf(IEnumerable<string> imagePaths, string targetFilePath)
        {
            // Adds one A4 portrait page per image, in the given order; the document title is the
            // target's file name.
            using (var document = new PdfDocument())
            {
                document.Info.Title = ZlpPathHelper.GetFileNameFromFilePath(targetFilePath);
                foreach (var imagePath in imagePaths)
                {
                    PdfPage page = document.AddPage();
                    page.Size = PdfSharp.PageSize.A4;
                    page.Orientation = PdfSharp.PageOrientation.Portrait;

                    using (XGraphics gfx = XGraphics.FromPdfPage(page))
                    using (XImage image = XImage.FromFile(imagePath))
                    {
                        // The page size in points is the box, and the image's pixel size is the
                        // starting size. An image that already fits is drawn at one point per
                        // pixel, from the top-left corner.
                        var (width, height) = ConstrainVerbose(image.PixelWidth, image.PixelHeight, (int)page.Width.Point, (int)page.Height.Point);
                        gfx.DrawImage(image, 0, 0, width, height);
                    }
                }

                // FileMode.Create truncates a file that the user chose to overwrite.
                using (var fileStream = new FileStream(targetFilePath, FileMode.Create))
                {
                    document.Save(fileStream, false);
                }
            }
        }

        private void ShowNewDocumentDialog(DataSourceViewModel dataSourceViewModel, string targetFilePath)
        {
            EverDocIMessageBox.Show(_language.GetTranslation("EverDoc.MainContent.ShowDocument"), IMessageBoxImage.Question, MessageBoxButton.YesNo,
                result =>
                {
                    if (result == MessageBoxResult.Yes)
                    {
                        // Null when the document could not be added; then nothing is shown.
                        var document = dataSourceViewModel.Files.FirstOrDefault(x => x.FullFilePath.Equals(targetFilePath, StringComparison.OrdinalIgnoreCase));
                        if (document != null)
                        {
                            _messageHub.Publish(new ShowDocument(document));
                        }
                    }
                });
        }

        /// <summary>
        /// Removes the pages from the view and deletes their image files.
        /// </summary>
        private void RemoveStoredImages(List<ScanImageViewModel> scanImageViewModels)
        {
            // A page leaves the view even when its file cannot be deleted; the failure is only
            // logged as a warning, and the loop goes on.
            foreach (ScanImageViewModel item in scanImageViewModels)
            {
                CapturedImages.Remove(item);
                try
                {
                    if (ZlpIOHelper.FileExists(item.OriginalFilePath))
                    {
                        ZlpIOHelper.DeleteFile(item.OriginalFilePath);
                    }
                }
                catch (Exception ex)
                {
                    _log?.Warn($"Could not delete scanned page '{item.OriginalFilePath}': {ex.Message}");
                }
            }
            // Raised once for the whole batch.
            InvokePropertyChanged(nameof(CanClearOrSave));
        }

        /// <summary>
        /// Scales an image into a box while keeping its aspect ratio, and only shrinks it: an image
        /// that already fits keeps its own pixel size.
        /// </summary>
        private static (double Width, double Height) ConstrainVerbose(int imageWidth, int imageHeight, int maxWidth, int maxHeight)
        {
            // Worked example with an A4 box of 595x842 (ratio 0.7067). A 2480x3508 scan (ratio
            // 0.7070) is relatively wider and too wide, so it becomes 595 x 841.6. A 1000x3000
            // image (ratio 0.333) is relatively taller and too high, so it becomes 280.7 x 842. A
            // 400x500 image fits and stays 400x500.
            float boxRatio = (float)maxWidth / maxHeight;
            float imageRatio = (float)imageWidth / imageHeight;

            if ((boxRatio <= imageRatio) && (imageWidth > maxWidth))
            {
                return (maxWidth, Math.Min(maxHeight, maxWidth / imageRatio));
            }
            else if ((boxRatio > imageRatio) && (imageHeight > maxHeight))
            {
                return (Math.Min(maxWidth, maxHeight * imageRatio), maxHeight);
            }
            return (imageWidth, imageHeight);
        }

        /// <summary>
        /// Clicks the message box's first button, e.g. to confirm the name dialog from a key binding.
        /// </summary>
        private static void CallOkButton(object obj)
        {
            EverDocIMessageBox msgBox = obj as EverDocIMessageBox;
            // Any other parameter, including null, does nothing.
            msgBox?.button1.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        #endregion

        #region Public methods

        /// <summary>
        /// On closing: the pages not saved are dropped with their files. The TWAIN bridge itself
        /// is ended by the application's exit.
        /// </summary>
        internal void CloseDown()
        {
            RemoveStoredImages(CapturedImages.ToList());
        }

        #endregion
    }
}
