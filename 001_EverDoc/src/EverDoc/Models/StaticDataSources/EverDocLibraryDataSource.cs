/*
 * Keeps one library folder in step with the document database. The constructor restores or creates
 * the single stored library source, chooses its folder, starts two file-system watchers and writes
 * the folder back to the settings. Watcher events arrive on background threads. Created files, or
 * every file found under a created directory, go one at a time through AddDocument, which waits
 * while State is Scanning. Deleted files and directories remove their documents through
 * EverDocEnvironmentService, and ReInitialize moves the source to another existing folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using AbDefault;
using AbLog.Commons.Interfaces;
using Autofac;
using EverDoc.Database;
using EverDoc.Helpers;
using EverDoc.Model;
using EverDoc.Model.Enums;
using EverDoc.Model.Messages;
using EverDoc.Services;
using EverDoc.View.Controls.InternalMessageBox;
using ZetaLongPaths;

namespace EverDoc.Models.StaticDataSources
{
    /// <summary>
    /// The EverDoc library: the folder the virtual printer, scans and phone downloads are saved to.
    /// Watchers import files put into it and drop documents whose files are deleted.
    /// </summary>
    public class EverDocLibraryDataSource : DataSource
    {
        /// <summary>
        /// The library folder when none is set: PrintLibrary in the local application data.
        /// </summary>
        public static string DefaultEverDocLibraryPath =>
            ZlpPathHelper.Combine(
                AbCommons.Helper.ApplicationPathHelper.GetApplicationLocalAppDataPath("Obrotia", nameof(EverDoc)),
                "PrintLibrary");

        /// <summary>
        /// Watches file names only, so a handler whose sender is this field knows that a single
        /// file was created or deleted.
        /// </summary>
        private FileSystemWatcher _fileWatcher;
        /// <summary>
        /// Watches directory names; its events cause a whole directory to be imported or all
        /// documents below a path to be removed.
        /// </summary>
        private FileSystemWatcher _dirWatcher;
        /// <summary>
        /// While false, both handlers ignore every event, but the watchers keep running; it is
        /// switched only by PauseFileSystemWatcher and ResumeFileSystemWatcher.
        /// </summary>
        private bool _reactOnFileSystemWatcher = true;

        public EverDocLibraryDataSource(IAbLog log, IDictionary<string, IEnumerable<Tag>> documentTags) : base(log)
        {
            // There is at most one library source: an existing database record keeps its Guid and
            // folder, and the folder setting is then ignored.
            var ds = DbDataSourceOperations.FindOneBySourceType(DataSourceType.EverDocLibrary);
            // State is set to Ready before InitFolder runs, because InitFolder may change it to
            // FolderNotFound.
            SourceType = (int) DataSourceType.EverDocLibrary;

            State = DataSourceState.Ready;
            if (ds == null)
            {
                Guid = System.Guid.NewGuid().ToString();
                InitFolder(App.Settings?.LibraryFolder);
                // The new source is saved only after InitFolder has set Folder and State.
                DbDataSourceOperations.Save(_log, this);
            }
            else
            {
                Guid = ds.Guid;
                InitialScan = ds.InitialScan;
                // Documents are loaded before InitFolder starts the watchers, so a delete event
                // can already find them in Files.
                GetFilesFromDatabase(documentTags);
                InitFolder(ds.Folder);
            }
            _log?.Info("EverDoc Library initialized on '" + Folder + "'");
        }

        /// <summary>
        /// Ueberprueft die angegebenen Ordner und erstellt ihn gegebenenfalls neu.
        /// </summary>
        private void InitFolder(string folder)
        {
            // A blank setting falls back to the default folder, which is created when missing, so
            // this branch never ends in FolderNotFound.
            if (string.IsNullOrWhiteSpace(folder))
            {
                if (!ZlpIOHelper.DirectoryExists(DefaultEverDocLibraryPath))
                {
                    ZlpIOHelper.CreateDirectory(DefaultEverDocLibraryPath);
                }
                Folder = DefaultEverDocLibraryPath;
            }
            else
            {
                Folder = folder;
                if (!ZlpIOHelper.DirectoryExists(folder))
                {
                    // String.Equals compares ordinally, so a stored default path that differs only
                    // in letter case counts as a custom folder and ends in FolderNotFound.
                    if (Folder.Equals(DefaultEverDocLibraryPath))
                    {
                        ZlpIOHelper.CreateDirectory(DefaultEverDocLibraryPath);
                    }
                    else
                    {
                        State = DataSourceState.FolderNotFound;
                        // Returns before the watchers start and before the setting is saved, so
                        // Folder keeps the missing path and no events are raised for it.
                        return;
                    }
                }   
            }

            InitFileSystemWatcher();
            // Without settings the folder is used but not saved.
            if (App.Settings != null)
            {
                App.Settings.LibraryFolder = Folder;
                App.Settings.Save();
            }
        }

        private void InitFileSystemWatcher()
        {
            // Watchers of a previous folder stop, so they import nothing more into this source.
            _fileWatcher?.Dispose();
            _dirWatcher?.Dispose();
            // With IncludeSubdirectories set, files in nested folders raise events as well.
            _fileWatcher = new FileSystemWatcher(Folder)
            {
                Filter = "*.*", IncludeSubdirectories = true,
                NotifyFilter = (NotifyFilters.FileName | NotifyFilters.LastWrite)
            };
            _dirWatcher = new FileSystemWatcher(Folder)
            {
                Filter = "*.*", IncludeSubdirectories = true,
                NotifyFilter = (NotifyFilters.DirectoryName | NotifyFilters.LastWrite)
            };
            _fileWatcher.Created += CreatedWatcher;
            _dirWatcher.Created += CreatedWatcher;
            _fileWatcher.Deleted += DeletedWatcher;
            _dirWatcher.Deleted += DeletedWatcher;
            _fileWatcher.EnableRaisingEvents = true;
            _dirWatcher.EnableRaisingEvents = true;
        }

        private void CreatedWatcher(object sender, FileSystemEventArgs args)
        {
            // A watcher may also report other change types, so only Created events are handled,
            // and only while the watchers are not paused.
            if (args.ChangeType == WatcherChangeTypes.Created && _reactOnFileSystemWatcher)
            {
                // DataSourceService reads the OCR setting for embedded images itself.
                if (sender == _fileWatcher)
                {
                    AddDocument(args.FullPath);
                }
                else
                {
                    // A directory that is created or moved in raises one event for the directory
                    // itself, so its files are collected here and added one by one.
                    var filePaths = DataSourceService.ExtractFilesFromDirectories(new List<string>() {args.FullPath});
                    foreach (var path in filePaths)
                    {
                        AddDocument(path.FullName);
                    }
                }
            }
        }

        private void DeletedWatcher(object sender, FileSystemEventArgs args)
        {
            if (args.ChangeType == WatcherChangeTypes.Deleted && _reactOnFileSystemWatcher)
            {
                try
                {
                    if (sender == _fileWatcher)
                    {
                        // SingleOrDefault throws if two documents share this path; the catch below
                        // logs that case and nothing is removed.
                        var document = Files.SingleOrDefault(x => x.FullFilePath == args.FullPath);
                        if (document != null)
                        {
                            App.DiContainer.Resolve<EverDocEnvironmentService>().RemoveDocument(this, document);
                        }
                    }
                    else
                    {
                        // A deleted directory raises a single event for the directory, so every
                        // document whose Path is the deleted path or lies below it is removed. The
                        // list is copied first because RemoveDocument changes Files during the loop.
                        var foundFiles = new List<Document>(Files.Where(x => x.Path.Equals(args.FullPath) || x.Path.StartsWith(args.FullPath + System.IO.Path.DirectorySeparatorChar)));
                        foreach (var document in foundFiles)
                        {
                            App.DiContainer.Resolve<EverDocEnvironmentService>().RemoveDocument(this, document);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and not rethrown, so a failed removal does not escape into
                    // the watcher's thread.
                    _log?.Error(ex);
                }
            }
        }

        public void PauseFileSystemWatcher()
        {
            _reactOnFileSystemWatcher = false;
        }

        public void ResumeFileSystemWatcher()
        {
            _reactOnFileSystemWatcher = true;
        }

        private void AddDocument(string path, bool showNotifications = false)
        {
            var dataSourceService = App.DiContainer.Resolve<DataSourceService>();
            if (dataSourceService.IgnoreFile(path))
            {
                return;
            }
            // Each call waits, polling once a second, while another import or scan holds Scanning.
            // For example, a file created two and a half seconds into a scan waits through three
            // sleeps. If the state becomes ScanAbort, the file is skipped.
            while (State == DataSourceState.Scanning)
            {
                Thread.Sleep(1000);
                if (State == DataSourceState.ScanAbort)
                {
                    return;
                }
            }

            _log?.Info("Trying to add file '" + path + "' to the library '" + Name + "'.");
            // Claims the source so that other watcher threads entering this method wait in the
            // loop above.
            State = DataSourceState.Scanning;

            var progressText = AbstractApplication.Language.GetTranslation("EverDoc.Settings.DataSourceContent.ImportingFile") +
                               ZlpPathHelper.GetFileNameFromFilePath(path);
            Text = progressText;
            // The id ties the progress text published here to the RemoveProgressText that clears
            // it.
            var id = System.Guid.NewGuid().ToString();
            App.MessageHub.Publish(new UpdateProgressText(id, progressText, ProgressBarPriority.FileScan));
            var status = dataSourceService.AddDocument(path, this, null, false, false);
            // State is reset right after the import so that waiting threads can continue, whatever
            // status was returned.
            State = DataSourceState.Ready;
            Text = "";
            App.MessageHub.Publish(new RemoveProgressText(id));
            
            // Both calls in this file leave showNotifications false, so on their path the status
            // is never shown.
            if (!showNotifications) return;
            switch (status)
            {
                case DocumentAddStatus.Success:
                    _log?.Info("File '" + path + "' successfully added to the library '" + Name + "'");
                    break;
                // The message boxes are created on the UI thread through the dispatcher, since
                // this method runs on a watcher or scan thread.
                case DocumentAddStatus.Error:
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                        EverDocIMessageBox.Show(string.Format(AbstractApplication.Language.GetTranslation("EverDoc.Balloons.ErrorWhileImporting"), path));
                    }));
                    break;
                case DocumentAddStatus.FileTypeNotSupported:
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                        EverDocIMessageBox.Show(AbstractApplication.Language.GetTranslation("EverDoc.FileTypeNotSupported"));
                    }));
                    break;
                case DocumentAddStatus.InUse:
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                        EverDocIMessageBox.Show(AbstractApplication.Language.GetTranslation("EverDoc.FileInUse"));
                    }));
                    break;
            }
        }

        /// <summary>
        /// Moves the library to another existing folder; the caller (the source's view model)
        /// scans it afterwards.
        /// </summary>
        public bool ReInitialize(string folder, bool removeDocumentsFromDataSource = true)
        {
            // The folder is checked first; if it is missing, the documents and the current
            // watchers stay as they are.
            if (!ZlpIOHelper.DirectoryExists(folder))
            {
                State = DataSourceState.FolderNotFound;
                return false;
            }
            State = DataSourceState.Ready;

            if (removeDocumentsFromDataSource)
            {
                // ToArray copies Files, because RemoveDocument removes entries from it during the
                // loop.
                foreach (var document in Files.ToArray())
                {
                    App.DiContainer.Resolve<EverDocEnvironmentService>().RemoveDocument(this, document, false);
                }
            }

            // The folder is known to exist here, so InitFolder replaces the watchers and saves the
            // new folder to the settings.
            InitFolder(folder);
            // Printer output is pointed at the folder that InitFolder stored.
            PrinterHelper.SetOutputFolder(_log, Folder);
            Update();
            return true;
        }

        public static void CreateDesktopLinkToEverDocLibrary(IAbLog log, string folder)
        {
            try
            {
                // A COM shell object is created from its class id and used through dynamic, so
                // member calls are resolved only at run time.
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromCLSID(new System.Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
                try
                {
                    string strDesktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    // The shortcut always gets the same file name on the current user's desktop.
                    var shortcutName = System.IO.Path.Combine(strDesktop, "EverDoc Library.lnk");
                    dynamic shortcut = shell.CreateShortcut(shortcutName);
                    try
                    {
                        shortcut.TargetPath = folder;
                        shortcut.IconLocation = "shell32.dll, 4";
                        shortcut.Save();
                    }
                    finally
                    {
                        // Each finally block releases its COM object even if a later call throws,
                        // so the shortcut is released before the shell.
                        Marshal.FinalReleaseComObject(shortcut);
                    }
                }
                finally
                {
                    Marshal.FinalReleaseComObject(shell);
                }
            }
            catch (COMException e)
            {
                // Failures are only logged; the caller is not told whether the shortcut was
                // created.
                log?.Error("Error while creating desktop link", e);
            }
            catch (Exception e)
            {
                log?.Error("Error while creating desktop link", e);
            }
        }
    }
}
