/*
 * Walks a data source's folder tree, keeps the files whose extension matches a supported document
 * type and that DataSourceService does not ignore, and adds each one not already in the source
 * through DataSourceService.AddDocument. GetAllSubDirectories lists visible subfolders
 * recursively, GetAllFiles filters the root and each subfolder, and ScanAndAddToDataSource drives
 * the import. The shared DataSource is both control and output: its State is polled to stop early
 * and its Text is overwritten with progress messages. Progress entries go out over the message
 * hub, and per-file result notices are queued on the WPF dispatcher.
 */
using AbDefault;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EverDoc.Model;
using EverDoc.Model.Enums;
using EverDoc.Model.Messages;
using EverDoc.Services;
using EverDoc.View.Controls.InternalMessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ZetaLongPaths;

namespace EverDoc.Helpers
{
    internal sealed class DirectoryCrawler
    {
        private readonly IAbLog _log;
        private readonly IMessageHub _messageHub;
        private readonly EverDocEnvironmentService _everDocEnvironmentService;
        private readonly DataSourceService _dataSourceService;
        private readonly DataSource _source;

        public DirectoryCrawler(IAbLog log, IMessageHub messageHub, EverDocEnvironmentService everDocEnvironmentService, DataSourceService dataSourceService, DataSource dataSource)
        {
            _log = log;
            _messageHub = messageHub;
            _everDocEnvironmentService = everDocEnvironmentService;
            _dataSourceService = dataSourceService;
            _source = dataSource;
        }

        /// <summary>
        /// Returns full paths, or an empty list when the root folder does not exist. Errors reading
        /// a subfolder are logged and that folder is skipped, but an error reading the root folder
        /// itself reaches the caller.
        /// </summary>
        private IEnumerable<string> GetAllFiles(string sourceFolder)
        {
            List<string> filesToScan = new List<string>();

            if (ZlpIOHelper.DirectoryExists(sourceFolder))
            {
                ZlpDirectoryInfo dir = new ZlpDirectoryInfo(sourceFolder);
                _log?.Info(@"Gathering sub-directories of " + sourceFolder + @"...");
                var subFolders = GetAllSubDirectories(sourceFolder);

                _log?.Info("Gathering supported document types...");
                // Each supported type becomes "." plus its lowercased enum name, so a value named
                // Docx would give ".docx". The file's extension is lowercased too, so
                // "Report.DOCX" still matches.
                var supportedTypes = new HashSet<string>(_everDocEnvironmentService.TextProcessors.SupportedDocumentTypes.Select(dt => "." + dt.ToString().ToLower()));

                _log?.Info(@"Gathering files from " + sourceFolder + @"...");
                filesToScan.AddRange(
                    dir.GetFiles().Where(file => _source.State != DataSourceState.ScanAbort)
                    .Select(file => new { file, extension = ZlpPathHelper.GetExtension(file.FullName) })
                    .Where(a => supportedTypes.Contains(a.extension.ToLower()) && (!_dataSourceService.IgnoreFile(a.file)))
                    .Select(a => a.file.FullName)
                );

                // Folders are listed before any files are read, so each one is checked again and
                // skipped if it has gone in the meantime.
                foreach (var folder in subFolders.Where(d => ZlpIOHelper.DirectoryExists(d)))
                {
                    try
                    {
                        ZlpDirectoryInfo dirInfo = new ZlpDirectoryInfo(folder);
                        ZlpFileInfo[] files = dirInfo.GetFiles();

                        // Set before the folder's files are filtered, so the source shows which
                        // folder is being read.
                        _source.Text = AbstractApplication.Language.GetTranslation("EverDoc.Settings.DataSourceContent.ScanningFolder") + dirInfo.Name;

                        filesToScan.AddRange(
                            files.Where(file => _source.State != DataSourceState.ScanAbort)
                            .Select(file => new { file, extension = ZlpPathHelper.GetExtension(file.FullName) })
                            .Where(t => supportedTypes.Contains(t.extension.ToLower()) && !_dataSourceService.IgnoreFile(t.file))
                            .Select(t => t.file.FullName)
                        );
                    }
                    catch (Exception e)
                    {
                        _log?.Error(e);
                    }
                }
            }

            return filesToScan;
        }

        /// <summary>
        /// Depth-first recursion, so each folder appears before its children. Hidden folders, names
        /// starting with "." and "__MACOSX" are skipped together with their whole subtree. If
        /// listing a child's subtree fails, the child stays in the list and only its descendants
        /// are lost.
        /// </summary>
        private IEnumerable<string> GetAllSubDirectories(string folder)
        {
            List<string> subfolders = new List<string>();

            foreach (ZlpDirectoryInfo subDir in ZlpIOHelper.GetDirectories(folder, "*", System.IO.SearchOption.TopDirectoryOnly))
            {
                ZlpDirectoryInfo di = new ZlpDirectoryInfo(subDir);
                if (!di.Attributes.HasFlag(ZetaLongPaths.Native.FileAttributes.Hidden) && !di.Name.StartsWith(".") && !di.Name.Equals("__MACOSX"))
                {
                    subfolders.Add(di.FullName);
                    try
                    {
                        subfolders.AddRange(GetAllSubDirectories(di.FullName));
                    }
                    catch (Exception e)
                    {
                        _log?.Error(e);
                    }
                }
            }

            return subfolders;
        }

        /// <summary>
        /// Compares strings by their lowercased form. GetHashCode lowercases the same way, so
        /// strings it treats as equal hash alike, and null hashes to 0.
        /// </summary>
        internal class IgnoreCaseComparer : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                return x.ToLower() == y.ToLower();
            }

            public int GetHashCode(string obj)
            {
                return obj?.ToLower().GetHashCode() ?? 0;
            }
        }

        public void ScanAndAddToDataSource(Action finishHandler, bool showNotifications, IEnumerable<Tag> tags = null)
        {
            IEnumerable<string> allFiles = GetAllFiles(_source.Folder);

            // Tags are loaded only for an initial scan when the caller passed none. Tag links are
            // matched to in-memory Tag objects by Guid, and links without a matching tag are
            // dropped. The Select and Where chain is deferred, so this matching runs each time the
            // sequence is enumerated.
            if (_source.InitialScan && tags == null)
            {
                _log?.Info("Gathering tags from data source " + _source.Name + "...");
                tags = EverDoc.Database.DbDataSourceTagsOperations.GetAllTagsForDataSource(_log, _source).
                    Select(dst => _everDocEnvironmentService.Tags.
                    FirstOrDefault(t => t.Guid == dst.TagID))
                    .Where(t=>t != null);
            }

            // Built from the paths already in the source and compared by exact, case-sensitive
            // string. A path that differs only by letter case therefore counts as a new file.
            HashSet<string> presentFiles = new HashSet<string>(_source.Files.Select(d => d.FullFilePath));

            _log?.Info($"Enumerating {allFiles.Count()} files in source {_source.Name}...");
            foreach (var file in allFiles)
            {
                try
                {
                    // Any state other than Scanning, including ScanAbort, ends the scan at once:
                    // finishHandler is called, the method returns, and Text is not set to the done
                    // message.
                    if (_source.State == DataSourceState.Scanning)
                    {
                        if (!presentFiles.Contains(file))
                        {
                            _source.Text = AbstractApplication.Language.GetTranslation("EverDoc.Settings.DataSourceContent.ImportingFile") + ZlpPathHelper.GetFileNameFromFilePath(file);
                            // The same guid pairs the progress entry with its later removal.
                            string guid = Guid.NewGuid().ToString();
                            _messageHub.Publish(new UpdateProgressText(guid, string.Format(AbstractApplication.Language.GetTranslation("EverDoc.AddingDocument"), ZlpPathHelper.GetFileNameFromFilePath(file), _source.Name), ProgressBarPriority.FileScan));
                            _log?.Info("Trying to add file '" + file + "' to the library '" + _source.Name + "' ...");
                            DocumentAddStatus result;
                            try
                            {
                                result = _dataSourceService.AddDocument(file, _source, tags, false, false);
                            }
                            finally
                            {
                                // Removed even when the add throws, so the entry never stays shown.
                                _messageHub.Publish(new RemoveProgressText(guid));
                            }
                            // Recorded so a path that appears twice in allFiles is imported once.
                            // This line is skipped if AddDocument threw.
                            presentFiles.Add(file);

                            if (showNotifications)
                            {
                                // BeginInvoke only queues the notice, so the scan goes on without
                                // waiting for the UI. file and result are declared per iteration,
                                // so each queued closure sees its own values.
                                _ = Application.Current.Dispatcher.BeginInvoke((System.Threading.ThreadStart)(() =>
                                {
                                    // Success is only logged, each other listed status shows a
                                    // message box, and any status not listed shows nothing.
                                    switch (result)
                                    {
                                        case DocumentAddStatus.Success:
                                            _log?.Info("File '" + file + "' successfully added to the library '" + _source.Name + "'");
                                            break;
                                        case DocumentAddStatus.Error:
                                            EverDocIMessageBox.Show(string.Format(AbstractApplication.Language.GetTranslation("EverDoc.Balloons.ErrorWhileImporting"), file));
                                            break;
                                        case DocumentAddStatus.FileTypeNotSupported:
                                            EverDocIMessageBox.Show(AbstractApplication.Language.GetTranslation("EverDoc.FileTypeNotSupported"));
                                            break;
                                        case DocumentAddStatus.Ignored:
                                            EverDocIMessageBox.Show(AbstractApplication.Language.GetTranslation("EverDoc.FileIgnored"));
                                            break;
                                        case DocumentAddStatus.InUse:
                                            EverDocIMessageBox.Show(AbstractApplication.Language.GetTranslation("EverDoc.FileInUse"));
                                            break;
                                    }
                                }));
                            }
                        }
                    }
                    else
                    {
                        finishHandler();
                        return;
                    }
                }
                catch (AccessViolationException e)
                {
                    _log?.Error("File: " + file + ", ", e);
                }
                catch (Exception e)
                {
                    _log?.Error("File: " + file + ", ", e);
                }
            }


            // Reached only when every file was handled while State stayed Scanning.
            _source.Text = AbstractApplication.Language.GetTranslation("EverDoc.Settings.DataSourceContent.Done");
            finishHandler();
        }
    }
}
