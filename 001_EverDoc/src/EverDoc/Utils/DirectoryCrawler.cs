/*
 * Walks a data source's folder tree, collects files whose extension is a supported document type,
 * and imports each one the source does not already hold. GetAllFiles reads the root folder and
 * then every folder that GetAllSubDirectories returns, which skips hidden folders, dot-prefixed
 * folders and __MACOSX. ScanAndAddToDataSource imports the collected list one file at a time. It
 * shows progress through _source.Text and app progress entries and can show a popup per result. It
 * reads _source.State before each file and calls finishHandler whether the run stops early or
 * completes.
 */
using Everdoc.Models;
using Everdoc.Models.Enums;
using ZetaLongPaths;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Everdoc.Controls.InternalMessageBox;

namespace Everdoc.Utils
{
    class DirectoryCrawler
    {

        private readonly DataSource _source;

        public DirectoryCrawler(DataSource dataSource)
        {
            _source = dataSource;
        }

        private IEnumerable<string> GetAllFiles(string sourceFolder)
        {
            var list = new List<string>();

            if (ZlpIOHelper.DirectoryExists(sourceFolder))
            {
                var dir = new ZlpDirectoryInfo(sourceFolder);

                var directories = GetAllSubDirectories(sourceFolder);

                // Each supported type becomes a lowercase dotted extension; a type named Pdf
                // becomes ".pdf". The file's extension is also lowercased, so "SCAN.PDF" matches.
                var supportedTypes = App.EverdocEnvironment.TextProcessors.SupportedDocumentTypes.Select(x => $".{x.ToString().ToLower()}").ToArray();

                list.AddRange(dir.GetFiles()
                    .Where(file => _source.State != DataSourceState.ScanAbort)
                    .Select(file => new { file, extension = ZlpPathHelper.GetExtension(file.FullName) })
                    .Where(a => supportedTypes.Contains(a.extension.ToLower()) && !DataSourceHelper.IgnoreFile(a.file))
                    .Select(a => a.file.FullName)
                );

                // The list is flat because the recursion already ran. Each folder is checked again
                // because it may have been removed since it was listed.
                foreach (var directory in directories)
                {
                    if (ZlpIOHelper.DirectoryExists(directory))
                    {
                        // A failure in one folder is logged and skips only that folder's files.
                        try
                        {
                            var subDirectory = new ZlpDirectoryInfo(directory);
                            var files = subDirectory.GetFiles();

                            _source.Text = C.L.EverDoc_SettingsDataSourceContent_ScanningFolder + subDirectory.Name;

                            list.AddRange(files
                                .Where(file => _source.State != DataSourceState.ScanAbort)
                                .Select(file => new { file, extension = ZlpPathHelper.GetExtension(file.FullName) })
                                .Where(t => supportedTypes.Contains(t.extension.ToLower()) && !DataSourceHelper.IgnoreFile(t.file))
                                .Select(t => t.file.FullName)
                            );
                        }
                        catch (Exception ex)
                        {
                            AbSettings.G.log(ex);
                        }
                    }
                }
            }

            // Built eagerly. The list is empty when sourceFolder does not exist.
            return list;
        }

        private static IEnumerable<string> GetAllSubDirectories(string folder)
        {
            var list = new List<string>();

            // Only the top level is listed, and recursion happens below only for folders that pass
            // the filter, so nothing inside a hidden or excluded folder is visited.
            var directories = ZlpIOHelper.GetDirectories(folder, "*", System.IO.SearchOption.TopDirectoryOnly);
            foreach (var directory in directories)
            {
                if (
                    !directory.Attributes.HasFlag(ZetaLongPaths.Native.FileAttributes.Hidden)
                    && !directory.Name.StartsWith(".")
                    && !directory.Name.Equals("__MACOSX")
                )
                {
                    list.Add(directory.FullName);
                    // If a nested folder cannot be read, its subtree is dropped, but the folder
                    // itself stays in the list because it was added first.
                    try
                    {
                        list.AddRange(GetAllSubDirectories(directory.FullName));
                    }
                    catch (Exception ex)
                    {
                        AbSettings.G.log(ex);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Compares strings by their lowercased form. GetHashCode lowercases too, so strings that
        /// compare equal hash alike, and null hashes to 0.
        /// </summary>
        internal class IgnoreCaseComparer : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                return x.ToLower() == y.ToLower();
            }

            public int GetHashCode(string obj)
            {
                return obj == null ? 0 : obj.ToLower().GetHashCode();
            }
        }

        public void ScanAndAddToDataSource(Action finishHandler, bool showNotifications, bool ocrEmbeddedImages, List<Tag> tags = null)
        {
            // The full file list is gathered before importing starts, so files that appear during
            // the import are not part of this run.
            var files = GetAllFiles(_source.Folder).ToList();

            // Only an initial scan with no caller tags loads the tag links stored for the source.
            // Each stored TagID is matched by Guid against App.EverdocEnvironment.Tags, and links
            // with no match are dropped. If nothing is stored, tags stays null.
            if (_source.InitialScan && tags == null)
            {
                var dataSourceTags = database.DbDataSourceTagsOperations.GetAllTagsForDataSource(_source);

                if (dataSourceTags != null && dataSourceTags.Count > 0)
                {
                    tags = new List<Tag>();
                    foreach (var dataSourceTag in dataSourceTags)
                    {
                        var tag = App.EverdocEnvironment.Tags.FirstOrDefault(x => x.Guid == dataSourceTag.TagID);
                        if (tag != null)
                        {
                            tags.Add(tag);
                        }
                    }
                }
            }

            foreach (var file in files)
            {
                try
                {
                    // Any state other than Scanning ends the run here. finishHandler is still
                    // called, but the Done text at the end is not set.
                    if (_source.State != DataSourceState.Scanning)
                    {
                        finishHandler();
                        return;
                    }

                    // Files the source already holds are skipped, so a rescan imports only new
                    // files.
                    if (!_source.HasDocument(file))
                    {
                        _source.Text = C.L.EverDoc_SettingsDataSourceContent_ImportingFile + ZlpPathHelper.GetFileNameFromFilePath(file);

                        var pId = App.EverDocBaseViewModel.AddProgressText(string.Format(C.L.EverDocAddingDocument, ZlpPathHelper.GetFileNameFromFilePath(file), _source.Name), Everdoc.ViewModels.EverDocBaseViewModel.Priority.FileScan);

                        AbSettings.G.log("Trying to add file '" + file + "' to the library '" + _source.Name + "'");

                        DocumentAddStatus result;
                        // The finally block removes the progress entry even when AddDocument
                        // throws; the exception then goes to the outer catch for this file.
                        try
                        {
                            result = DataSourceHelper.AddDocument(file, _source, ocrEmbeddedImages, tags, false);
                        }
                        finally
                        {
                            // Removed even when AddDocument throws, so the entry never stays shown.
                            App.EverDocBaseViewModel.RemoveProgressText(pId);
                        }

                        if (showNotifications)
                        {
                            // BeginInvoke queues the popup on the UI dispatcher without waiting,
                            // so the loop continues at once. file and result are declared per
                            // iteration, so each callback sees its own file and status.
                            Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
                            {
                                switch (result)
                                {
                                    case DocumentAddStatus.Success:
                                        AbSettings.G.log("File '" + file + "' successfully added to the library '" + _source.Name + "'");
                                        var popup = new AbGui.NotifyIcon.DefaultNotificationPopup();
                                        var text = string.Format(C.L.EverDoc_Balloons_Newfile, ZlpPathHelper.GetFileNameFromFilePath(file));
                                        var model = new AbGui.Controls.NotifyIcon.BalloonModel()
                                        {
                                            Text = text,
                                            IsMainButtonVisible = false
                                        };
                                        popup.DataContext = model;
                                        C.N.Balloon(popup, 3000, System.Windows.Controls.Primitives.PopupAnimation.Slide, false);
                                        break;

                                    // Error, InUse, FileTypeNotSupported and Ignored open a
                                    // message box. AlreadyExists, NoFileTypeFound and any other
                                    // status stay silent.
                                    case DocumentAddStatus.Error:
                                        EverDocIMessageBox.Show(string.Format(C.L.EverDoc_Balloons_ErrorWhileImporting, file));
                                        break;

                                    case DocumentAddStatus.InUse:
                                        EverDocIMessageBox.Show(C.L.FileInUse);
                                        break;

                                    case DocumentAddStatus.FileTypeNotSupported:
                                        EverDocIMessageBox.Show(C.L.FileTypeNotSupported);
                                        break;

                                    case DocumentAddStatus.Ignored:
                                        EverDocIMessageBox.Show(C.L.FileIgnored);
                                        break;
                                    case DocumentAddStatus.AlreadyExists:
                                        break;

                                    case DocumentAddStatus.NoFileTypeFound:
                                        break;

                                    default:
                                        break;
                                }
                            }));
                        }
                    }
                }
                catch (AccessViolationException ex)
                {
                    AbSettings.G.log(ex);
                    AbSettings.G.log("File: " + file);
                    AbSettings.G.log("Message: " + ex.Message);
                }
                catch (Exception ex)
                {
                    AbSettings.G.log(ex);
                    AbSettings.G.log("File: " + file);
                    AbSettings.G.log("Message: " + ex.Message);
                }
            }
            // Reached only when every file was processed while the state stayed Scanning.
            _source.Text = C.L.EverDoc_SettingsDataSourceContent_Done;
            finishHandler();
        }
    }
}
