/*
 * Moves a library's folder to a place the user picks. SelectFolder fills TargetFolder through a
 * folder dialog, and MoveCommand runs MoveTo with it; the command is enabled only while CanMoveTo
 * accepts the target. MoveTo checks again, creates the target and pauses the library's file
 * watcher while the content is moved recursively. It then rebases each stored document path onto
 * the target, moves and saves the library map, stores the new folder on the library and refreshes
 * its document view models. Any exception is logged and makes the result false.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using AbCommons.Commands;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EverDoc.Database;
using EverDoc.Model.Messages;
using EverDoc.Services;
using Ookii.Dialogs.Wpf;
using ZetaLongPaths;

namespace EverDoc.ViewModel.ViewModels
{
    /// <summary>
    /// Backs the move-library panel: the user picks (or creates) a target folder, and the library
    /// moves its files there, keeping each document with its keywords and index entry.
    /// </summary>
    public sealed class MoveDataSourceViewModel : EverDocBaseViewModel
    {
        private readonly EverDocEnvironmentService _everDocEnvironmentService;
        /// <summary>
        /// The chosen target. MoveCommand's can-execute reads it, so an empty or nested value keeps
        /// the move disabled.
        /// </summary>
        private string _targetFolder;

        public delegate MoveDataSourceViewModel Factory(DataSourceViewModel dataSourceViewModel);

        public DataSourceViewModel DataSourceViewModel { get; }

        public string TargetFolder
        {
            get => _targetFolder;
            set => SetProperty(ref _targetFolder, value);
        }

        public ICommand SelectFolderCommand { get; }

        public ICommand MoveCommand { get; }

        public MoveDataSourceViewModel(IAbLog log, IMessageHub messageHub, EverDocEnvironmentService everDocEnvironmentService, DataSourceViewModel dataSourceViewModel)
            : base(log, messageHub)
        {
            _everDocEnvironmentService = everDocEnvironmentService;
            DataSourceViewModel = dataSourceViewModel;
            SelectFolderCommand = new RelayCommand(SelectFolder);
            MoveCommand = new RelayCommand(_ => MoveTo(TargetFolder), _ => CanMoveTo(TargetFolder));
        }

        private void SelectFolder(object obj)
        {
            var dialog = new VistaFolderBrowserDialog { ShowNewFolderButton = true };
            // The dialog opens at the current choice when there is one.
            if (!string.IsNullOrWhiteSpace(TargetFolder))
            {
                dialog.SelectedPath = TargetFolder;
            }

            // Cancel leaves TargetFolder as it was.
            if (dialog.ShowDialog() == true)
            {
                TargetFolder = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// A target must be named and must not be the library folder or lie inside it.
        /// </summary>
        public bool CanMoveTo(string targetFolder)
        {
            if (string.IsNullOrWhiteSpace(targetFolder) || string.IsNullOrWhiteSpace(DataSourceViewModel.Folder))
            {
                return false;
            }

            // Both paths get a trailing separator before the prefix test, which ignores case. So
            // 'C:\Lib' blocks 'C:\Lib' itself and 'C:\Lib\Sub', because 'C:\Lib\Sub\' starts with
            // 'C:\Lib\'. It allows 'C:\Library', because 'C:\Library\' does not.
            var source = WithSeparator(ZlpPathHelper.GetFullPath(DataSourceViewModel.Folder));
            var target = WithSeparator(ZlpPathHelper.GetFullPath(targetFolder));
            return !target.StartsWith(source, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Moves every file and folder of the library into the target folder (created if needed),
        /// points the documents, the library map and the library at the new place and saves them.
        /// </summary>
        public bool MoveTo(string targetFolder)
        {
            // MoveTo is public, so the check is repeated for callers that bypass the command.
            if (!CanMoveTo(targetFolder))
            {
                return false;
            }

            // The old folder is needed below to rebase the document paths, after the library's
            // folder has changed.
            var sourceFolder = DataSourceViewModel.Folder;
            _log?.Info($"Moving data source '{DataSourceViewModel.Name}' from '{sourceFolder}' to '{targetFolder}'...");
            try
            {
                ZlpIOHelper.CreateDirectory(targetFolder);
                // The watcher stays paused for the whole move and is resumed in finally. If moving
                // throws, the outer catch is reached before any stored path changes.
                _messageHub.Publish(new StopFileSystemWatcher(DataSourceViewModel));
                try
                {
                    MoveFolderContent(sourceFolder, targetFolder);
                }
                finally
                {
                    _messageHub.Publish(new StartFileSystemWatcher(DataSourceViewModel));
                }

                // Each path is rebased onto the target. With source 'C:\Lib' and target 'D:\New',
                // 'C:\Lib\a\b.pdf' becomes 'D:\New\a\b.pdf'. The loop walks a copy of the list.
                foreach (var document in DataSourceViewModel.DataSource.Files.ToArray())
                {
                    document.Path = ZlpPathHelper.Combine(targetFolder, GetRelativePath(sourceFolder, document.Path));
                    DbDocumentOperations.Update(document);
                }

                // The map is moved and saved before the library's own folder is changed.
                _everDocEnvironmentService.LibraryMap.MoveDocumentFolder(sourceFolder, targetFolder);
                _everDocEnvironmentService.LibraryMap.Save();

                DataSourceViewModel.DataSource.Folder = targetFolder;
                DataSourceViewModel.Save();
                // The library keeps its new folder in the settings as it re-initialises.
                DataSourceViewModel.ReInitialize(targetFolder, false);
                // Each document view model is asked to update its path after reinitialisation; one
                // change notification then covers the whole list.
                foreach (var documentViewModel in DataSourceViewModel.Files)
                {
                    documentViewModel.UpdatePath();
                }
                DataSourceViewModel.NotifyFilesChanged();
                _log?.Info("Done moving data source.");
                return true;
            }
            catch (Exception e)
            {
                // Steps finished before the failure stay as they are; nothing here undoes them.
                _log?.Error($"Error while moving data source to '{targetFolder}'", e);
                return false;
            }
        }

        /// <summary>
        /// Moves the top-level files by name. Each subfolder is then recreated under the target,
        /// filled recursively, and its emptied source deleted non-recursively. The folder passed in
        /// as source is not deleted.
        /// </summary>
        private static void MoveFolderContent(string sourceFolder, string targetFolder)
        {
            foreach (var file in ZlpIOHelper.GetFiles(sourceFolder, "*"))
            {
                ZlpIOHelper.MoveFile(file.FullName, ZlpPathHelper.Combine(targetFolder, file.Name));
            }

            foreach (var folder in ZlpIOHelper.GetDirectories(sourceFolder, "*", SearchOption.TopDirectoryOnly))
            {
                var subFolder = ZlpPathHelper.Combine(targetFolder, folder.Name);
                ZlpIOHelper.CreateDirectory(subFolder);
                MoveFolderContent(folder.FullName, subFolder);
                ZlpIOHelper.DeleteDirectory(folder.FullName, false);
            }
        }

        /// <summary>
        /// Expects the path to lie inside the folder. With folder 'C:\Lib' or 'C:\Lib\', the cut
        /// starts at index 6. So 'C:\Lib\a\b.pdf' gives '\a\b.pdf', and trimming gives 'a\b.pdf'.
        /// Math.Min yields an empty string for a path shorter than that.
        /// </summary>
        private static string GetRelativePath(string folder, string path)
        {
            var relative = path.Substring(Math.Min(path.Length, WithSeparator(folder).Length - 1));
            return relative.TrimStart('\\', '/');
        }

        /// <summary>
        /// Either separator counts as present; otherwise the platform separator is appended, so
        /// 'C:\Lib' becomes 'C:\Lib\'.
        /// </summary>
        private static string WithSeparator(string folder)
        {
            return folder.EndsWith("\\") || folder.EndsWith("/") ? folder : folder + Path.DirectorySeparatorChar;
        }
    }
}
