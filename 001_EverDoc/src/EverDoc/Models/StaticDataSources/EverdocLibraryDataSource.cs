using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using AbSettings;
using Everdoc.Controls.InternalMessageBox;
using Everdoc.Models.Enums;
using Everdoc.ViewModels;
using ZetaLongPaths;
using AbGui.Controls.NotifyIcon;
using AbGui.NotifyIcon;
using Everdoc.Utils;

namespace Everdoc.Models.StaticDataSources
{
    public class EverdocLibraryDataSource : DataSource
    {
        private static readonly string _defaultEverdocLibraryPath =
            ZlpPathHelper.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Obrotia",
                "Everdoc", "PrintLibrary");

        private FileSystemWatcher _fileWatcher;
        private FileSystemWatcher _dirWatcher;
        private bool _reactOnFileSystemWatcher = true;

        public EverdocLibraryDataSource(string folder = null)
        {
            // There is at most one library source: an existing database record keeps its Guid and
            // folder, and the folder argument is then ignored.
            var ds = database.DbDataSourceOperations.FindOneBySourceType(DataSourceType.EverdocLibrary);
            SourceType = (int) DataSourceType.EverdocLibrary;

            State = DataSourceState.Ready;
            if (ds == null)
            {
                Guid = System.Guid.NewGuid().ToString();
                InitFolder(folder);
                database.DbDataSourceOperations.Save(this);
            }
            else
            {
                Guid = ds.Guid;
                // Known documents are loaded before the folder is set up, so watcher events that
                // arrive at once find them in Files.
                GetFilesFromDatabase();
                InitFolder(ds.Folder);
            }
            AbSettings.G.log("EverDoc Library initialized on '" + Folder + "'");
        }

        /// <summary>
        /// Ueberprueft die angegebenen Ordner und erstellt ihn gegebenenfalls neu.
        /// </summary>
        private void InitFolder(string folder)
        {
            if (string.IsNullOrWhiteSpace(folder))
            {
                if (!ZlpIOHelper.DirectoryExists(_defaultEverdocLibraryPath))
                {
                    ZlpIOHelper.CreateDirectory(_defaultEverdocLibraryPath);
                }
                Folder = _defaultEverdocLibraryPath;
            }
            else
            {
                Folder = folder;
                if (!ZlpIOHelper.DirectoryExists(folder))
                {
                    // Only the default folder is recreated when it is missing. Any other missing
                    // folder leaves the source in FolderNotFound without watchers and without
                    // storing the folder setting.
                    if (Folder.Equals(_defaultEverdocLibraryPath))
                    {
                        ZlpIOHelper.CreateDirectory(_defaultEverdocLibraryPath);
                    }
                    else
                    {
                        State = DataSourceState.FolderNotFound;
                        return;
                    }
                }   
            }

            InitFileSystemWatcher();
            // The folder is stored only after the watchers have started on an existing folder.
            G.Sk.SetEntry("LibraryFolder", Folder);
        }

        private void InitFileSystemWatcher()
        {
            _fileWatcher = new FileSystemWatcher(Folder)
            {
                Filter = "*.*", IncludeSubdirectories = true,
                NotifyFilter = (NotifyFilters.FileName | NotifyFilters.LastWrite)
            };
            // A second watcher reports directory names, so a folder copied or moved in as a whole
            // is seen and the files inside it are imported one by one.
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
            // Watcher events arrive on thread-pool threads, not the UI thread. While the watcher
            // is paused, files created in the folder are never imported later by this handler.
            if (args.ChangeType == WatcherChangeTypes.Created && _reactOnFileSystemWatcher)
            {
                if (sender == _fileWatcher)
                {
                    // The view model setting is preferred when it exists; before the UI is built
                    // the stored setting is read, with false as the default.
                    AddDocument(args.FullPath,
                        App.EverDocBaseViewModel?.SettingContentViewModel?.OcrEmbeddedImages ??
                        G.Sk.GetValue("OcrEmbeddedImages", false));
                }
                else
                {
                    var filePaths = DataSourceHelper.ExtractFilesFromDirectories(new List<string>() {args.FullPath});
                    foreach (var path in filePaths)
                    {
                        AddDocument(path.OriginalPath,
                            App.EverDocBaseViewModel?.SettingContentViewModel?.OcrEmbeddedImages ??
                            G.Sk.GetValue("OcrEmbeddedImages", false));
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
                        // SingleOrDefault throws if two documents share the same full path; the
                        // catch below logs that instead of letting it escape the watcher thread.
                        var document = Files.SingleOrDefault(x => x.FullFilePath == args.FullPath);
                        if (document != null)
                        {
                            App.EverdocEnvironment.RemoveDocument(this, document);
                        }
                    }
                    else
                    {
                        // A deleted directory raises a single event for the directory, so every
                        // document whose Path equals the deleted path is removed. The list is
                        // copied first because RemoveDocument changes Files during the loop.
                        var foundFiles = new List<Document>(Files.Where(x => x.Path.Equals(args.FullPath)));
                        foreach (var document in foundFiles)
                        {
                            App.EverdocEnvironment.RemoveDocument(this, document);
                        }
                    }
                }
                catch (Exception ex)
                {
                    G.log(ex);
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

        private void AddDocument(string path, bool ocrEmbeddedImages, bool showNotifications = false)
        {
            if (DataSourceHelper.IgnoreFile(path))
            {
                return;
            }
            // Only one import runs at a time: this waits, polling once a second, while a scan is
            // in progress, and gives up without adding the file if the scan is aborted meanwhile.
            while (_scanOngoing)
            {
                if (State == DataSourceState.ScanAbort)
                {
                    return;
                }
                Thread.Sleep(1000);
            }

            G.log("Trying to add file '" + path + "' to the library '" + Name + "'.");
            // State and Text are reset after the add whatever status it returns, so the progress
            // entry never stays behind after an import.
            State = DataSourceState.Scanning;

            var progressText = C.L.EverDoc_SettingsDataSourceContent_ImportingFile +
                               ZlpPathHelper.GetFileNameFromFilePath(path);
            Text = progressText;
            var id = App.EverDocBaseViewModel.AddProgressText(progressText,
                EverDocBaseViewModel.Priority.FileScan);
            var status = DataSourceHelper.AddDocument(path, this, ocrEmbeddedImages);
            State = DataSourceState.Ready;
            Text = "";
            App.EverDocBaseViewModel.RemoveProgressText(id);
            
            // Watcher-driven imports call this without notifications, so nothing is shown for
            // them; the status is only reported when showNotifications is true.
            if (!showNotifications) return;
            switch (status)
            {
                case DocumentAddStatus.Success:
                    G.log("File '" + path + "' successfully added to the library '" + Name + "'");
                    // The popups and message boxes are created on the UI thread through the
                    // dispatcher, since this method runs on a watcher or scan thread.
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                        var p = new DefaultNotificationPopup();
                        var text = string.Format(C.L.EverDoc_Balloons_Newfile,
                            ZlpPathHelper.GetFileNameFromFilePath(path));
                        var balloonModel = new BalloonModel()
                        {
                            Text = text,
                            IsMainButtonVisible = false
                        };
                        p.DataContext = balloonModel;
                        // The balloon is shown for 3000 milliseconds.
                        C.N.Balloon(p, 3000, PopupAnimation.Slide, false);
                    }));
                    break;
                case DocumentAddStatus.Error:
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                        EverDocIMessageBox.Show(string.Format(C.L.EverDoc_Balloons_ErrorWhileImporting, path));
                    }));
                    break;
                case DocumentAddStatus.FileTypeNotSupported:
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                        EverDocIMessageBox.Show(C.L.FileTypeNotSupported);
                    }));
                    break;
                case DocumentAddStatus.InUse:
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                        EverDocIMessageBox.Show(C.L.FileInUse);
                    }));
                    break;
            }
        }

        public bool ReInitialize(string folder, bool removeDocumentsFromDataSource = true)
        {
            if (!ZlpIOHelper.DirectoryExists(folder))
            {
                State = DataSourceState.FolderNotFound;
                return false;
            }
            State = DataSourceState.Ready;

            if (removeDocumentsFromDataSource)
            {
                // ToArray takes a copy because RemoveDocument changes Files while the loop runs.
                foreach (var document in Files.ToArray())
                {
                    App.EverdocEnvironment.RemoveDocument(this, document, false);
                }
            }

            // The existing watchers are not stopped before new ones are created here.
            InitFolder(folder);
            Update();
            // A full rescan of the new folder follows, using the current OCR setting from the
            // settings view model, which must already exist.
            Scan(false, App.EverDocBaseViewModel.SettingContentViewModel.OcrEmbeddedImages);
            return true;
        }

        public static void CreateDesktopLinkToEverDocLibrary(string folder)
        {
            try
            {
                // This is the COM class behind the Windows Script Host shell object, used here
                // only to write a .lnk file.
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromCLSID(new System.Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
                try
                {
                    string strDesktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    var shortcutName = System.IO.Path.Combine(strDesktop, "EverDoc Library.lnk");
                    dynamic shortcut = shell.CreateShortcut(shortcutName);
                    try
                    {
                        shortcut.TargetPath = folder;
                        // Uses icon index 4 of shell32.dll.
                        shortcut.IconLocation = "shell32.dll, 4";
                        shortcut.Save();
                    }
                    finally
                    {
                        // Each COM object is released in its own finally block, so the shell
                        // object is still released if creating or saving the shortcut throws.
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
                G.log("Error while creating desktop link");
                G.log(e);
            }
            catch (Exception e)
            {
                G.log("Error while creating desktop link");
                G.log(e);
            }
        }
    }
}
