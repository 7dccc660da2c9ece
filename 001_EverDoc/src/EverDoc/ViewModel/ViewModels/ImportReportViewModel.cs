/*
 * Takes paths dropped on the main view, expands folders into their files and, on a worker task,
 * copies each supported file into the library's folder and adds it to the library's data source.
 * Each file gets an ImportFile with a status, and the finished ImportReport is passed to
 * ShowImportReport, which fills ImportFiles and publishes ShowImportReportControl. Files whose
 * name already exists in the library stay AlreadyExists until an overwrite command removes the old
 * document, copies over it and adds the file again. Both the import and the overwrite publish
 * StopFileSystemWatcher before writing and StartFileSystemWatcher in a finally block, so the
 * library does not pick up its own copies.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using AbCommons.Commands;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EverDoc.Helpers;
using EverDoc.Model;
using EverDoc.Model.Enums;
using EverDoc.Model.Messages;
using EverDoc.Services;
using ZetaLongPaths;

namespace EverDoc.ViewModel.ViewModels
{
    /// <summary>
    /// Imports dropped files into the library and backs the import report: the files imported
    /// and not imported, and overwriting the files that already existed in the library.
    /// </summary>
    public sealed class ImportReportViewModel : EverDocBaseViewModel
    {
        private readonly EverDocViewModel _everDocViewModel;
        private readonly EverDocEnvironmentService _everDocEnvironmentService;
        private readonly DataSourceService _dataSourceService;

        private bool _showProgressBar;
        private bool _showDataGrid;
        /// <summary>
        /// Starts empty so the counts and bindings read zero before the first report;
        /// ShowImportReport replaces the whole collection rather than refilling it.
        /// </summary>
        private ObservableCollection<ImportFile> _importFiles = new ObservableCollection<ImportFile>();
        private bool _showOverwriteAllDocuments;

        public ICommand ToggleDataGridCommand { get; }
        public ICommand CloseCommand { get; }
        public ICommand OverwriteDocumentCommand { get; }
        public ICommand OverwriteAllDocumentsCommand { get; }

        public ObservableCollection<ImportFile> ImportFiles
        {
            get => _importFiles;
            private set => SetProperty(ref _importFiles, value);
        }

        /// <summary>
        /// Recomputed on every read and raises no change notice of its own; InvokeCountsChanged
        /// announces it whenever statuses change.
        /// </summary>
        public int ImportedFilesCount => ImportFiles.Count(x => x.Status == ImportStatus.Success);

        /// <summary>
        /// Every status other than Success counts, AlreadyExists included.
        /// </summary>
        public int NotImportedFilesCount => ImportFiles.Count(x => x.Status != ImportStatus.Success);

        public bool ShowDataGrid
        {
            get => _showDataGrid;
            set => SetProperty(ref _showDataGrid, value);
        }

        public bool ShowProgressBar
        {
            get => _showProgressBar;
            set => SetProperty(ref _showProgressBar, value);
        }

        public bool ShowOverwriteAllDocuments
        {
            get => _showOverwriteAllDocuments;
            set => SetProperty(ref _showOverwriteAllDocuments, value);
        }

        public ImportReportViewModel(IAbLog log, IMessageHub messageHub, EverDocViewModel everDocViewModel, EverDocEnvironmentService everDocEnvironmentService, DataSourceService dataSourceService)
            : base(log, messageHub)
        {
            _everDocViewModel = everDocViewModel;
            _everDocEnvironmentService = everDocEnvironmentService;
            _dataSourceService = dataSourceService;

            ToggleDataGridCommand = new RelayCommand(_ => ShowDataGrid = !ShowDataGrid);
            CloseCommand = new RelayCommand(_ => _messageHub.Publish(new HideImportReportControl()));
            OverwriteDocumentCommand = new RelayCommand(OverwriteDocument);
            // Takes a snapshot of the AlreadyExists entries when the command runs, so status
            // changes made during the overwrite do not alter which files are processed.
            OverwriteAllDocumentsCommand = new RelayCommand(_ => Overwrite(ImportFiles.Where(x => x.Status == ImportStatus.AlreadyExists).ToList()));
        }

        /// <summary>
        /// Copies the dropped files (and the files in dropped folders) into the library, adds them
        /// and shows the report. A file whose name the library already holds is left for the user
        /// to overwrite.
        /// </summary>
        public void ImportDocuments(IEnumerable<string> droppedPaths)
        {
            // The library's DataSourceViewModel; the watcher messages below carry it, so only this
            // view model pauses and resumes its folder watcher.
            var library = _everDocViewModel.EverDocLibrary;
            // A dropped folder contributes every file in it and in its subfolders, and a dropped
            // file contributes itself; e.g. dropping a folder holding a.pdf and sub\b.pdf gives
            // two paths. The list is built on the calling thread before the task starts.
            var files = droppedPaths.SelectMany(path => ZlpIOHelper.DirectoryExists(path)
                ? System.IO.Directory.GetFiles(path, "*", System.IO.SearchOption.AllDirectories)
                : new[] { path }).ToList();

            ShowProgressBar = true;
            Task.Factory.StartNew(() =>
            {
                var report = new ImportReport();
                _messageHub.Publish(new StopFileSystemWatcher(library));
                try
                {
                    foreach (var file in files)
                    {
                        // Only the file name is kept, so subfolders are flattened into the
                        // library's folder: a folder holding x.pdf and sub\x.pdf yields the same
                        // destination twice, and the second file finds the first copy already
                        // there and becomes AlreadyExists.
                        var destination = ZlpPathHelper.Combine(library.Folder, ZlpPathHelper.GetFileNameFromFilePath(file));
                        var importFile = new ImportFile(file, destination, ImportStatus.Unknown);
                        report.ImportFiles.Add(importFile);

                        // The checks run in this order, so an ignored file is never reported as
                        // unsupported, and an existing destination is only reported for supported
                        // files.
                        if (_dataSourceService.IgnoreFile(file))
                        {
                            importFile.Status = ImportStatus.Ignored;
                        }
                        else if (!_dataSourceService.IsDocumentTypeSupported(ZlpPathHelper.GetExtension(file), out _))
                        {
                            importFile.Status = ImportStatus.NotSupported;
                        }
                        else if (ZlpIOHelper.FileExists(destination))
                        {
                            importFile.Status = ImportStatus.AlreadyExists;
                        }
                        else
                        {
                            // Copies without overwriting; if the add then does not return success,
                            // the entry is marked Ignored.
                            ZlpIOHelper.CopyFile(file, destination, false);
                            importFile.Status = AddToLibrary(destination) ? ImportStatus.Success : ImportStatus.Ignored;
                        }
                    }
                }
                finally
                {
                    // Runs even when a copy or an add throws, so the watcher is resumed whatever
                    // happens.
                    _messageHub.Publish(new StartFileSystemWatcher(library));
                }

                return report;
            }).ContinueWith(task =>
            {
                // Runs after the worker task ends either way; on failure the error is logged and
                // no report is shown, so ImportFiles keeps whatever it held before.
                ShowProgressBar = false;
                if (task.Exception != null)
                {
                    _log?.Error("Error while importing dropped files", task.Exception);
                    return;
                }

                ShowImportReport(task.Result);
            });
        }

        /// <summary>
        /// Shows the given report; the overwrite-all option is offered when a file already
        /// existed.
        /// </summary>
        public void ShowImportReport(ImportReport importReport)
        {
            ImportFiles = new ObservableCollection<ImportFile>(importReport.ImportFiles);
            // The overwrite-all option appears only if at least one entry is AlreadyExists; the
            // counts are announced by hand because they are computed properties.
            ShowOverwriteAllDocuments = ImportFiles.Any(x => x.Status == ImportStatus.AlreadyExists);
            InvokeCountsChanged();
            _messageHub.Publish(new ShowImportReportControl());
        }

        /// <summary>
        /// Lets the first column take the width the other columns leave.
        /// </summary>
        public void UpdateControlSize(double width, DataGrid dataGrid)
        {
            // There is nothing to size without a grid or without columns.
            if (dataGrid == null || dataGrid.Columns.Count == 0)
            {
                return;
            }

            double otherColumnsWidth = dataGrid.Columns.Skip(1).Sum(c => c.ActualWidth);
            // Example: a width of 800 with other columns of 150 and 100 gives the first column
            // 550; a width smaller than the other columns' total is clamped to 0 instead of a
            // negative length.
            dataGrid.Columns[0].Width = new DataGridLength(Math.Max(0, width - otherColumnsWidth));
        }

        private void OverwriteDocument(object obj)
        {
            if (obj is ImportFile file)
            {
                Overwrite(new List<ImportFile> { file });
            }
        }

        /// <summary>
        /// Replaces the library's document by the dropped file, with the library's folder watcher
        /// paused.
        /// </summary>
        private void Overwrite(List<ImportFile> importFiles)
        {
            // An empty list starts no task and leaves the progress bar untouched.
            if (importFiles.Count == 0)
            {
                return;
            }

            var library = _everDocViewModel.EverDocLibrary;
            ShowProgressBar = true;
            Task.Factory.StartNew(() =>
            {
                _messageHub.Publish(new StopFileSystemWatcher(library));
                try
                {
                    foreach (var importFile in importFiles)
                    {
                        // The library's document is found by full path, ignoring case, and is
                        // removed from the data source before the file is copied over it; with no
                        // match, the copy and the add still go ahead.
                        var originalFile = library.DataSource.Files.FirstOrDefault(x => x.FullFilePath.Equals(importFile.DestinationFullPath, StringComparison.OrdinalIgnoreCase));
                        if (originalFile != null)
                        {
                            _everDocEnvironmentService.RemoveDocument(library.DataSource, originalFile, false, false);
                        }

                        ZlpIOHelper.CopyFile(importFile.FullPath, importFile.DestinationFullPath, true);
                        // Only a successful add turns the entry into Success; otherwise it stays
                        // AlreadyExists, so it is still counted as not imported and the
                        // overwrite-all option remains.
                        if (AddToLibrary(importFile.DestinationFullPath, true))
                        {
                            importFile.Status = ImportStatus.Success;
                        }
                    }
                }
                finally
                {
                    _messageHub.Publish(new StartFileSystemWatcher(library));
                }
            }).ContinueWith(task =>
            {
                // Unlike the import, the overwrite updates the report even after an error, because
                // entries already done had their status set in place on the shown ImportFile
                // objects.
                if (task.Exception != null)
                {
                    _log?.Error("Error while overwriting documents", task.Exception);
                }

                ShowProgressBar = false;
                ShowOverwriteAllDocuments = ImportFiles.Any(x => x.Status == ImportStatus.AlreadyExists);
                InvokeCountsChanged();
            });
        }

        private bool AddToLibrary(string path, bool overwrite = false)
        {
            var library = _everDocViewModel.EverDocLibrary;
            // Returns true only for DocumentAddStatus.Success; the overwrite flag is passed
            // through to the service's AddDocument.
            if (_dataSourceService.AddDocument(path, library.DataSource, null, overwrite, false) == DocumentAddStatus.Success)
            {
                _log?.Info("File '" + path + "' successfully added to the library '" + library.Name + "'");
                return true;
            }

            return false;
        }

        private void InvokeCountsChanged()
        {
            // Both counts are derived from ImportFiles, so they are raised together after any
            // status change.
            InvokePropertyChanged(nameof(ImportedFilesCount));
            InvokePropertyChanged(nameof(NotImportedFilesCount));
        }
    }
}
