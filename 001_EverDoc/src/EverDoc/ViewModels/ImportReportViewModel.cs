/*
 * Presents the result of an import: the report's file entries, counts of entries marked Success
 * and not, and flags that drive the progress bar, the data grid and the overwrite-all button. The
 * two overwrite commands run on a background task. It pauses the library's file system watcher,
 * removes any library document at an entry's destination path, copies the source over the
 * destination, adds it back to the library, and marks the entry Success when that add succeeds. A
 * continuation logs any exception and, through the UI dispatcher, hides the progress bar and
 * re-announces both counts.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Everdoc.Models.Enums;
using Everdoc.Utils;
using Everdoc.ViewModels.Commands;
using ZetaLongPaths;

namespace Everdoc.ViewModels
{
    public class ImportReportViewModel : ViewModelBase
    {
        /// <summary>
        /// The report given to the constructor; its file list is read into ImportFiles once.
        /// </summary>
        public readonly ImportReport ImportReport;

        private bool _showProgressBar;
        private bool _showDataGrid;
        private ObservableCollection<ImportFile> _importFiles;
        private bool _showOverwriteAllDocuments;

        public ICommand ToggleDataGridCommand { get; set; }
        public ICommand CloseCommand { get; set; }
        public ICommand OverwriteDocumentCommand { get; set; }
        public ICommand OverwriteAllDocumentsCommand { get; set; }

        public ObservableCollection<ImportFile> ImportFiles
        {
            get { return _importFiles; }
            set
            {
                _importFiles = value;
                InvokePropertyChanged("ImportFiles");
            }
        }

        public int ImportedFilesCount
        {
            // Recomputed from the current statuses on every read; an overwrite raises the change
            // notification for both counts when it ends.
            get { return ImportFiles.Count(x => x.Status == ImportStatus.Success); }
        }

        /// <summary>
        /// Counts every entry not marked Success, AlreadyExists entries included.
        /// </summary>
        public int NotImportedFilesCount
        {
            get { return ImportFiles.Count(x => x.Status != ImportStatus.Success); }
        }

        public bool ShowDataGrid
        {
            get { return _showDataGrid; }
            set
            {
                _showDataGrid = value;
                InvokePropertyChanged("ShowDataGrid");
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

        public bool ShowOverwriteAllDocuments
        {
            get { return _showOverwriteAllDocuments; }
            set
            {
                _showOverwriteAllDocuments = value;
                InvokePropertyChanged("ShowOverwriteAllDocuments");
            }
        }

        public ImportReportViewModel(ImportReport importReport)
        {
			ImportReport = importReport;

            ImportFiles = new ObservableCollection<ImportFile>(ImportReport.ImportFiles);
            
            // Computed once here; the overwrite commands do not change it afterwards.
            ShowOverwriteAllDocuments = ImportFiles.Any(x => x.Status == ImportStatus.AlreadyExists);
            
            InitCommands();
        }

        private void InitCommands()
        {
            ToggleDataGridCommand = new RelayCommand(ToggleDataGrid);
            CloseCommand = new RelayCommand(Close);
            OverwriteDocumentCommand = new RelayCommand(OverwriteDocument);
            OverwriteAllDocumentsCommand = new RelayCommand(OverwriteAllDocuments);
        }

        private void ToggleDataGrid(object obj)
        {
            ShowDataGrid = !ShowDataGrid;
        }

        /// <summary>
        /// Only asks the main content view model to close the import report control.
        /// </summary>
        private static void Close(object obj)
        {
            App.EverDocBaseViewModel.MainContentViewModel.CloseImportReportControl();
        }

        /// <summary>
        /// The progress bar is shown on the calling thread before the task starts, and only the
        /// continuation hides it.
        /// </summary>
        private void OverwriteAllDocuments(object obj)
        {
            ShowProgressBar = true;

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                App.EverDocBaseViewModel.EverdocLibrary.PauseFileSystemWatcher();

                try
                {
                    // Only AlreadyExists entries are handled. For each one, a library document
                    // whose full path equals the destination exactly (ordinal, case-sensitive) is
                    // removed first, then the source is copied over the destination and added
                    // back.
                    foreach (var importFile in ImportFiles.Where(x => x.Status == ImportStatus.AlreadyExists))
                    {
                        var originalFile = App.EverDocBaseViewModel.EverdocLibrary.Files
                            .FirstOrDefault(x => x.Document.FullFilePath.Equals(importFile.DestinationFullPath));

                        if (originalFile != null)
                        {
                            App.EverdocEnvironment.RemoveDocument(originalFile.Document, true, false);
                        }

                        ZlpIOHelper.CopyFile(importFile.FullPath, importFile.DestinationFullPath, true);

                        // An entry whose add does not return Success keeps its status and stays in
                        // the not-imported count.
                        if (App.EverDocBaseViewModel.EverdocLibrary.AddDocument(importFile.DestinationFullPath, App.EverDocBaseViewModel.SettingContentViewModel.OcrEmbeddedImages, true) == DocumentAddStatus.Success)
                        {
                            AbSettings.G.log("File '" + importFile.DestinationFullPath + "' successfully added to the library '" + App.EverDocBaseViewModel.EverdocLibrary.Name + "'");
                            importFile.Status = ImportStatus.Success;
                        }
                    }
                }
                finally
                {
                    // Restarted also when a copy or add throws.
                    App.EverDocBaseViewModel.EverdocLibrary.StartFileSystemWatcher();
                }
            }).ContinueWith(a =>
            {
                // Only the files whose add succeeded were marked Success above; a failure ends the
                // loop and is logged here.
                if (a.Exception != null)
                {
                    AbSettings.G.log("Exception while overwriting documents");
                    AbSettings.G.log(a.Exception);
                }

                // No scheduler is given to this continuation, so it can run off the UI thread; the
                // progress flag and the count notifications therefore go through the dispatcher.
                Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
                {
                    ShowProgressBar = false;
                    InvokePropertyChanged("ImportedFilesCount");
                    InvokePropertyChanged("NotImportedFilesCount");
                }));
            });
        }

        /// <summary>
        /// Follows the same steps as OverwriteAllDocuments for a single entry; an argument that is
        /// not an ImportFile does nothing.
        /// </summary>
        private void OverwriteDocument(object obj)
        {
            var file = obj as ImportFile;

            if (file != null)
            {
                ShowProgressBar = true;

                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    App.EverDocBaseViewModel.EverdocLibrary.PauseFileSystemWatcher();

                    try
                    {
                        var originalFile = App.EverDocBaseViewModel.EverdocLibrary.Files
                            .FirstOrDefault(x => x.Document.FullFilePath.Equals(file.DestinationFullPath));

                        if (originalFile != null)
                        {
                            App.EverdocEnvironment.RemoveDocument(originalFile.Document, true, false);
                        }

                        App.EverDocBaseViewModel.EverdocLibrary.PauseFileSystemWatcher();

                        ZlpIOHelper.CopyFile(file.FullPath, file.DestinationFullPath, true);

                        if (App.EverDocBaseViewModel.EverdocLibrary.AddDocument(file.DestinationFullPath, App.EverDocBaseViewModel.SettingContentViewModel.OcrEmbeddedImages, true) == DocumentAddStatus.Success)
                        {
                            AbSettings.G.log("File '" + file.DestinationFullPath + "' successfully added to the library '" + App.EverDocBaseViewModel.EverdocLibrary.Name + "'");
                            // The first entry with the same destination path is the one marked,
                            // which is the argument itself unless an earlier entry shares that
                            // path.
                            var f = ImportFiles.FirstOrDefault(x => x.DestinationFullPath.Equals(file.DestinationFullPath));
                            if (f != null)
                                f.Status = ImportStatus.Success;
                        }
                    }
                    finally
                    {
                        // Runs whether or not the copy or the add throws, so the watcher is
                        // running again before the continuation sees any exception.
                        App.EverDocBaseViewModel.EverdocLibrary.StartFileSystemWatcher();
                    }
                }).ContinueWith(a =>
                {
                    // Marked Success above only when AddDocument returned Success; a failure is
                    // logged here.
                    if (a.Exception != null)
                    {
                        AbSettings.G.log("Exception while overwriting document");
                        AbSettings.G.log(a.Exception);
                    }

                    Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
                    {
                        ShowProgressBar = false;
                        InvokePropertyChanged("ImportedFilesCount");
                        InvokePropertyChanged("NotImportedFilesCount");
                    }));
                });
            }
        }
    }
}
