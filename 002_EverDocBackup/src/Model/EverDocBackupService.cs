/*
 * Packs an application's Index folder, database folder and document library into a ZIP archive,
 * and restores such archives, moving the library to a new location when needed. Backup stores the
 * library under a fixed container entry, PrintLibrary or customLibraryFolder, plus an XML config
 * entry recording the version, the original path and which container was used. Restore reads that
 * entry to choose a path: archives with no readable XML config go to RestoreV1, and V2 archives go
 * to RestoreV2. When the library lands somewhere other than its recorded path, the SQLite database
 * and the JSON library maps are rewritten by swapping the lowercased old path prefix for the new
 * one, and the settings file is pointed at the new folder.
 */
namespace EverDocBackup.Model
{
    using Ionic.Zip;
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using AbCommons.Helper;
    using AbLog.Commons.Interfaces;
    using DapperExtensions;
    using DapperExtensions.Sql;
    using EverDoc.Database;
    using EverDoc.Model;
    using EverDoc.Model.Enums;
    using ZetaLongPaths;
    using _FileOperationHelper = EverDoc.Helpers.FileOperationHelper;
    using Document = EverDoc.Model.Document;
    using AppSettings = EverDocCommons.Model.AppSettings;

    /// <summary>
    /// Backup. Version 2, with configuration file.
    /// </summary>
    public static class EverDocBackupService
    {
        /// <summary>
        /// Entry and file names shared by backup and restore; restore finds things by matching
        /// these exact strings, so changing one stops existing archives from restoring as intended.
        /// </summary>
        private static readonly string _configFileString         = "config.cfg";
        private static readonly string _customLibraryFolderString = "customLibraryFolder";
        private static readonly string _databaseBackupFileString = "everdoc.backup";
        private static readonly string _databaseDirectoryString = "database";
        private static readonly string _databaseFileString      = "EverDoc.s3db";
        private static readonly string _defaultLibraryFolderString = "PrintLibrary";
        private static readonly string _indexBackupDirectoryString = "Index_backup";
        private static readonly string _indexDirectoryString    = "Index";
        /// <summary>
        /// The two library map files, each a JSON dictionary from document ID to file path;
        /// UpdateLibraryMap rewrites both whenever they exist.
        /// </summary>
        private static readonly string _libraryBackupMapFileString = "hmb.json";
        private static readonly string _libraryMapFileString    = "hm.json";

        /// <summary>
        /// Returns true only after the archive is saved; every failure is logged and yields false
        /// rather than throwing. An existing target is deleted before any check, so a later abort
        /// leaves no archive at the target at all. A missing index or database folder aborts inside
        /// the using block before Save, so nothing is written. Save raises progress on the calling
        /// thread, which sets pb.Value, so callers passing pb are expected to run on the thread
        /// that owns it.
        /// </summary>
        public static bool Backup(IAbLog log, string everDocLocalAppDataFolder, string everDocLibraryFolder, string target, ProgressBar pb)
        {
            log?.Info($"Starting backup V2 (LocalAppDataFolder: {everDocLocalAppDataFolder}, EverDoc Library folder: {everDocLibraryFolder}, Backup target file path: {target})");

            try
            {
                if (ZlpIOHelper.FileExists(target))
                {
                    log?.Warn($"ZIP file already exists. Deleting. ({target})");
                    ZlpIOHelper.DeleteFile(target);
                }

                if (!ZlpIOHelper.DirectoryExists(everDocLibraryFolder))
                {
                    log?.Error($"EverDoc library folder does not exists. ({everDocLibraryFolder})");
                    return false;
                }

                using (var zip = new ZipFile(target))
                {
                    // setting for umlaut handling
                    zip.AlternateEncodingUsage = ZipOption.Always;
                    // Always writing entry names as UTF-8 means names outside the default code
                    // page survive the round trip through restore.
                    zip.AlternateEncoding      = new UTF8Encoding();
                    // Zip64 extensions are written only when sizes or entry counts exceed the
                    // classic ZIP limits; the log after Save records whether that happened.
                    zip.UseZip64WhenSaving     = Zip64Option.AsNecessary;

                    if (pb != null)
                    {
                        zip.SaveProgress += (sender, args) =>
                        {
                            // The bar shows entries written over all entries, e.g. 30 of 120 gives
                            // 25; the zero checks skip early events and avoid dividing by zero.
                            if (args.EventType == ZipProgressEventType.Saving_AfterWriteEntry
                                && args.EntriesSaved > 0
                                && args.EntriesTotal > 0)
                            {
                                pb.Value = args.EntriesSaved * 100d / args.EntriesTotal;
                                // Invoking an empty delegate at Background priority makes the
                                // dispatcher first run all pending higher-priority work, including
                                // rendering, so the bar repaints while Save holds the UI thread.
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
                            }
                        };
                    }

                    string indexFolderPath = ZlpPathHelper.Combine(everDocLocalAppDataFolder, _indexDirectoryString);
                    if (!ZlpIOHelper.DirectoryExists(indexFolderPath))
                    {
                        log?.Error($"Index folder does not exists. ({indexFolderPath})");
                        return false;
                    }

                    string databaseFolderPath = ZlpPathHelper.Combine(everDocLocalAppDataFolder, _databaseDirectoryString);
                    if (!ZlpIOHelper.DirectoryExists(databaseFolderPath))
                    {
                        log?.Error($"Database folder does not exists. ({databaseFolderPath})");
                        return false;
                    }

                    log?.Info($"Adding index folder. ({indexFolderPath})");
                    // Index and database are added whole under fixed names, so restore can extract
                    // them straight back into the data folder by those names.
                    zip.AddDirectory(indexFolderPath, _indexDirectoryString);

                    log?.Info($"Adding database folder. ({databaseFolderPath})");
                    zip.AddDirectory(databaseFolderPath, _databaseDirectoryString);

                    log?.Info("Adding backup version (V2)");

                    var config = new Configuration
                    {
                        BackupVersion      = BackupVersion.V2,
                        EverDocLibraryPath = everDocLibraryFolder
                    };

                    // Checking paths and serialize information about EverDoc library
                    log?.Info($"Adding EverDoc library folder. ({everDocLibraryFolder})");
                    // The container name chosen here is what restore strips from each library
                    // entry, and IsCustomPath in the config tells restore which name to look for.
                    if (IsEverDocLibraryinDefaultFolder(everDocLocalAppDataFolder, everDocLibraryFolder))
                    {
                        // default folder, only store the data on root, to backup data regardless of the user name
                        config.IsCustomPath = false;
                        StoreDirectory(zip, new ZlpDirectoryInfo(everDocLibraryFolder), _defaultLibraryFolderString);
                    }
                    else
                    {
                        // custom folder: also store data regardles of custom folder
                        config.IsCustomPath = true;
                        StoreDirectory(zip, new ZlpDirectoryInfo(everDocLibraryFolder), _customLibraryFolderString);
                    }

                    // Serialiize in ZIP file
                    string xmlConfig = SerializationHelper.XmlSerializeToString(config);
                    // The config goes in as a text entry at the archive root; finding it as valid
                    // XML is how Restore tells V2 archives from older ones.
                    zip.AddEntry(_configFileString, xmlConfig);

                    zip.Save(target);

                    log?.Info($"Zip saved with Zip64: {zip.OutputUsedZip64}");

                    return true;
                }
            }
            catch (Exception e)
            {
                // Catches failures from every step, including writing the ZIP, and reports them as
                // false.
                log?.Error($"Exception while accessing directory '{everDocLibraryFolder}' with target '{target}'.", e);
                return false;
            }
        }

        /// <summary>
        /// Not wrapped in a try block: an unreadable archive or an unsupported version surfaces as
        /// an exception, while failures inside either restore path are logged and returned as
        /// false. A config that is missing or is not valid XML selects V1. A V2 config selects V2.
        /// Any other deserialized version throws, including Unknown when the element is absent.
        /// </summary>
        public static bool Restore(IAbLog log, string sourceBackupFilePath, string targetAppDataFolder, ProgressBar pb)
        {
            using (ZipFile zip = ZipFile.Read(sourceBackupFilePath))
            {
                Configuration configuration = GetConfiguration(log, zip);

                if (configuration == null)
                {
                    return RestoreV1(log, zip, sourceBackupFilePath, targetAppDataFolder, pb);
                }
                else if (configuration.BackupVersion == BackupVersion.V2)
                {
                    return RestoreV2(log, configuration, zip, sourceBackupFilePath, targetAppDataFolder, pb);
                }
                else
                {
                    throw new InvalidOperationException("Unsupported backup version detected.");
                }
            }
        }

        /// <summary>
        /// Older archives come in two shapes. With a config entry, that entry holds the library
        /// path as plain text, which is why XML deserialization failed earlier. The library then
        /// returns to that exact path, and the index and database are extracted unchanged. Without
        /// a config entry, the archive is the whole data folder, and stored paths are rewritten
        /// afterwards.
        /// </summary>
        private static bool RestoreV1(IAbLog log, ZipFile zip, string sourceBackupFilePath, string targetAppDataFolder, ProgressBar pb)
        {
            log?.Info($"Restoring backup V1 ({sourceBackupFilePath}, {targetAppDataFolder}");
            try
            {
                if (!ZlpIOHelper.DirectoryExists(targetAppDataFolder))
                {
                    ZlpIOHelper.CreateDirectory(targetAppDataFolder);
                }

                // Registered before any extraction, so every extracted entry, library files
                // included, advances the bar.
                CreateZipProgressListener(zip, pb);

                if (zip.ContainsEntry(_configFileString))
                {
                    ZipEntry configEntry = zip[_configFileString];

                    string libraryPath;
                    using (var ms = new MemoryStream())
                    {
                        configEntry.Extract(ms);
                        ms.Position    = 0;
                        // The whole entry text, read with the reader's default UTF-8 decoding, is
                        // taken as the library path.
                        libraryPath = new StreamReader(ms).ReadToEnd();
                    }

                    ZlpDirectoryInfo libraryDir = new ZlpDirectoryInfo(libraryPath);
                    if (!libraryDir.Exists)
                    {
                        libraryDir.Create();
                    }

                    // Extract directories without directory
                    int prefixLength = _customLibraryFolderString.Length + 1;
                    // Each library file is renamed in memory to drop the container prefix before
                    // extraction, e.g. customLibraryFolder/sub/a.pdf with prefixLength 20 becomes
                    // sub/a.pdf under libraryDir. Directory entries are skipped because extracting
                    // a file creates its parent folders. The archive is never saved, so the
                    // renaming does not touch the file on disk.
                    zip.ToList().ForEach(zipEntry =>
                    {
                        if (zipEntry.FileName.StartsWith(_customLibraryFolderString))
                        {
                            if (!zipEntry.IsDirectory)
                            {
                                string withoutDirectory = zipEntry.FileName.Substring(prefixLength, zipEntry.FileName.Length - prefixLength);
                                zipEntry.FileName       = withoutDirectory;
                                zipEntry.Extract(libraryDir.FullName, ExtractExistingFileAction.OverwriteSilently);
                            }
                        }
                    });

                    // Selects every entry whose archive directory is Index and extracts it with
                    // its path, so files land in Index under targetAppDataFolder; the next line
                    // does the same for database.
                    zip.ExtractSelectedEntries("name = *", _indexDirectoryString, targetAppDataFolder, ExtractExistingFileAction.OverwriteSilently);
                    zip.ExtractSelectedEntries("name = *", _databaseDirectoryString, targetAppDataFolder, ExtractExistingFileAction.OverwriteSilently);
                }
                else
                {
                    // Extracts every entry with its archive path into the data folder, replacing
                    // files that already exist.
                    zip.ExtractAll(targetAppDataFolder, ExtractExistingFileAction.OverwriteSilently);

                    // Archives without configuration hold the older tool's whole data folder, the library
                    // under PrintLibrary: the library's data source, the map and the settings follow it here
                    if (zip.Any(zipEntry => zipEntry.FileName.StartsWith(_defaultLibraryFolderString)))
                    {
                        string libraryPath    = ZlpPathHelper.Combine(targetAppDataFolder, _defaultLibraryFolderString);
                        // Passing null as the old path makes UpdateDatabase take it from the
                        // stored data source folder. The value it returns is reused as the old
                        // prefix for the maps, and both get the lowercased new path.
                        string oldLibraryPath = UpdateDatabase(log, ZlpPathHelper.Combine(targetAppDataFolder, _databaseDirectoryString, _databaseFileString), null, libraryPath.ToLower());
                        UpdateLibraryMap(log, ZlpPathHelper.Combine(targetAppDataFolder, _indexDirectoryString), oldLibraryPath, libraryPath.ToLower());
                        // The settings receive the new path in its original letter case, unlike
                        // the database and maps.
                        UpdateSettingsFile(log, libraryPath);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                log?.Error($"Exception while restoring backup file \"{sourceBackupFilePath}\" to target \"{targetAppDataFolder}\".", e);
                return false;
            }
        }

        private static bool RestoreV2(IAbLog log, Configuration configuration, ZipFile zip, string sourceBackupFilePath,
            string targetAppDataFolder, ProgressBar pb)
        {
            log?.Info($"Restoring backup V2...\nBackup file: {sourceBackupFilePath}\nTarget AppData folder: {targetAppDataFolder}\nIsCustomPath: {configuration.IsCustomPath}\nCustom library folder: {configuration.EverDocLibraryPath}");

            try
            {
                if (!ZlpIOHelper.DirectoryExists(targetAppDataFolder))
                {
                    ZlpIOHelper.CreateDirectory(targetAppDataFolder);
                    log?.Info($"Created target roaming folder ({targetAppDataFolder})");
                }

                // Settings are pointed at the intended library folder before anything is
                // extracted; if creating a custom folder fails below, they are written again with
                // the default folder.
                UpdateSettingsFile(log, configuration.IsCustomPath ? configuration.EverDocLibraryPath : ZlpPathHelper.Combine(targetAppDataFolder, _defaultLibraryFolderString));

                CreateZipProgressListener(zip, pb);

                if (configuration.IsCustomPath)
                {
                    // custom EverDoc Library path
                    ZlpDirectoryInfo libraryFolder = new ZlpDirectoryInfo(configuration.EverDocLibraryPath);
                    if (!libraryFolder.Exists)
                    {
                        // library folder does not exists, could not be created
                        try
                        {
                            libraryFolder.Create();
                        }
                        catch (Exception e)
                        {
                            // If the custom folder cannot be created, the library goes to
                            // PrintLibrary under the target data folder instead. Because
                            // libraryFolder is replaced, the database and maps are then rewritten
                            // to that default path.
                            string defaultPath = ZlpPathHelper.Combine(targetAppDataFolder, _defaultLibraryFolderString);
                            log?.Warn($"Error while creating custom folder for EverDoc Library ({configuration.EverDocLibraryPath}). Using default EverDoc Library folder ({defaultPath})", e);
                            UpdateSettingsFile(log, defaultPath);
                            libraryFolder = new ZlpDirectoryInfo(defaultPath);
                            if (!libraryFolder.Exists)
                            {
                                libraryFolder.Create();
                            }
                        }
                    }

                    // adjust all data with new path
                    log?.Info($"Applying custom library folder ({libraryFolder.FullName}) ...");
                    // The full adapt sequence runs even when the custom path is unchanged,
                    // replacing the old prefix with FullName; customLibraryFolder is the prefix
                    // stripped from library entries.
                    AdaptToChangedLibraryPath(log, zip, configuration, targetAppDataFolder, libraryFolder.FullName, _customLibraryFolderString);
                }
                else
                {
                    // Default EverDoc Library path
                    string libraryPath = ZlpPathHelper.Combine(targetAppDataFolder, _defaultLibraryFolderString);
                    // Ordinal, case-sensitive comparison, so a recorded path that differs only in
                    // letter case takes the adapt branch, which rewrites stored paths in
                    // lowercase. When the paths match, extracting every entry as stored,
                    // PrintLibrary included, needs no path rewriting; only the config entry is
                    // surplus.
                    if (libraryPath.Equals(configuration.EverDocLibraryPath))
                    {
                        // the current EverDoc Library path is the same as the current folder
                        zip.ExtractAll(targetAppDataFolder, ExtractExistingFileAction.OverwriteSilently);

                        // Remove configuration file
                        string configFilePath = ZlpPathHelper.Combine(targetAppDataFolder, _configFileString);
                        if (ZlpIOHelper.FileExists(configFilePath))
                        {
                            log?.Info($"Deleting extracted config file {configFilePath}...");
                            ZlpIOHelper.DeleteFile(configFilePath);
                        }
                    }
                    else
                    {
                        // adjust all data with default path
                        log?.Info($"EverDoc Library path has changed. Updating database and index files...\nOld: {configuration.EverDocLibraryPath}\nNew: {libraryPath}");
                        AdaptToChangedLibraryPath(log, zip, configuration, targetAppDataFolder, libraryPath, _defaultLibraryFolderString);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                log?.Error($"Exception while restoring backup file '{sourceBackupFilePath}' to target '{targetAppDataFolder}'.", e);
                return false;
            }
        }

        /// <summary>
        /// Replaces the database and index with the archive's copies and rewrites their library
        /// paths, keeping the current ones aside so that a failure can roll them back. Order
        /// matters: the database is moved away before extraction so the archive copy takes its
        /// place, and the old index is moved before the new one is extracted so that no stale files
        /// mix in. On failure the database and index are restored and the exception is rethrown;
        /// library files already extracted stay in place.
        /// </summary>
        private static void AdaptToChangedLibraryPath(IAbLog log, ZipFile zip, Configuration configuration, string targetAppDataFolder, string targetLibraryPath, string libraryFolderString)
        {
            //-- 0. Paths used later:
            // - %appdata%\EverDoc\database
            // - %appdata%\EverDoc\database\EverDoc.s3db
            // - %appdata%\EverDoc\database\everdoc.backup
            // - %appdata%\EverDoc\Index
            // - %appdata%\EverDoc\Index_backup
            // - %appdata%\EverDoc\Index\hm.json
            // - %appdata%\EverDoc\Index\hmb.json

            string databaseFilePath           = ZlpPathHelper.Combine(targetAppDataFolder, _databaseDirectoryString, _databaseFileString);
            string backupDatabaseFilePath     = ZlpPathHelper.Combine(targetAppDataFolder, _databaseDirectoryString, _databaseBackupFileString);
            string indexDirectoryPath         = ZlpPathHelper.Combine(targetAppDataFolder, _indexDirectoryString);
            string backupIndexDirectoryPath   = ZlpPathHelper.Combine(targetAppDataFolder, _indexBackupDirectoryString);
            // Set only once the index was actually moved aside, so the rollback never moves a
            // missing backup folder over the index.
            bool indexBackedUp                = false;

            try
            {
                //-- 1. Backup database
                if (ZlpIOHelper.FileExists(databaseFilePath))
                {
                    if (ZlpIOHelper.FileExists(backupDatabaseFilePath))
                    {
                        log?.Info($"Deleting old database backup {backupDatabaseFilePath}...");
                        ZlpIOHelper.DeleteFile(backupDatabaseFilePath);
                    }
                    log?.Info($"Backing up existing database file ({databaseFilePath})...");
                    // Moving rather than copying leaves the path free for the extracted copy, and
                    // the moved file becomes the rollback source.
                    ZlpIOHelper.MoveFile(databaseFilePath, backupDatabaseFilePath, false);
                }

                //-- 2. Extract 1 database file
                string databaseFileEntryPath = ZlpPathHelper.Combine(_databaseDirectoryString, _databaseFileString);
                // An archive without this entry yields no entry here, and the failure that follows
                // triggers the rollback.
                ZipEntry databaseFileEntry   = zip[databaseFileEntryPath];
                log?.Info($"Extracting {databaseFileEntryPath} to {targetAppDataFolder} ...");
                // Extract keeps the entry's folder, so the file lands exactly at databaseFilePath.
                databaseFileEntry.Extract(targetAppDataFolder, ExtractExistingFileAction.OverwriteSilently);

                //-- 3. Update database path
                UpdateDatabase(log, databaseFilePath, configuration.EverDocLibraryPath.ToLower(), targetLibraryPath.ToLower());

                //-- 4. Backup index file
                if (ZlpIOHelper.DirectoryExists(indexDirectoryPath))
                {
                    if (ZlpIOHelper.DirectoryExists(backupIndexDirectoryPath))
                    {
                        log?.Info($"Deleting old index backup {backupIndexDirectoryPath}...");
                        ZlpIOHelper.DeleteDirectory(backupIndexDirectoryPath, true);
                    }
                    log?.Info($"Backing up existing index {indexDirectoryPath} ...");
                    // Any earlier Index_backup is deleted first, so the move has a free
                    // destination.
                    ZlpIOHelper.MoveDirectory(indexDirectoryPath, backupIndexDirectoryPath, false);
                    indexBackedUp = true;
                }

                //-- 5. Restore old index folder
                log?.Info($"Extracting index files ({_indexDirectoryString})...");
                zip.ExtractSelectedEntries("name = *", _indexDirectoryString, targetAppDataFolder, ExtractExistingFileAction.OverwriteSilently);

                //-- 6. Restore EverDoc library folder with new path
                int prefixLength = libraryFolderString.Length + 1;
                // Same prefix stripping as in V1: with PrintLibrary, prefixLength is 13, so
                // PrintLibrary/sub/a.pdf lands as sub/a.pdf under targetLibraryPath. The catch
                // logs the entry name, which may already be stripped, and rethrows so that the
                // outer rollback runs.
                zip.ToList().ForEach(zipEntry =>
                {
                    try
                    {
                        if (zipEntry.FileName.StartsWith(libraryFolderString))
                        {
                            if (!zipEntry.IsDirectory)
                            {
                                // Without container folder
                                string withoutDirectory = zipEntry.FileName.Substring(prefixLength, zipEntry.FileName.Length - prefixLength);
                                zipEntry.FileName       = withoutDirectory;
                                zipEntry.Extract(targetLibraryPath, ExtractExistingFileAction.OverwriteSilently);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        log?.Error($"Exception occurred while extracting file '{zipEntry.FileName}' to folder '{targetLibraryPath}'");
                        throw;
                    }
                    
                });

                //-- 7. Update library map
                UpdateLibraryMap(log, indexDirectoryPath, configuration.EverDocLibraryPath.ToLower(), targetLibraryPath.ToLower());

                //-- 8. Delete backups
                ZlpIOHelper.DeleteFile(backupDatabaseFilePath);
                if (ZlpIOHelper.DirectoryExists(backupIndexDirectoryPath))
                {
                    ZlpIOHelper.DeleteDirectory(backupIndexDirectoryPath, true);
                }
                // After a success, the old index backup is gone and an empty Index_backup folder
                // is left in its place.
                ZlpIOHelper.CreateDirectory(backupIndexDirectoryPath);
            }
            catch (Exception e)
            {
                log?.Error($"Error while updating database with new EverDoc Library path\nOld: {configuration.EverDocLibraryPath}\nNew: {targetLibraryPath}", e);
                // Restore database
                if (ZlpIOHelper.FileExists(backupDatabaseFilePath))
                {
                    log?.Info($"Restoring backup DB ({databaseFilePath})...");
                    _FileOperationHelper.PerformFileOperation(
                        () =>
                        {
                            // The extracted copy is deleted first so that the original can be
                            // moved back onto its path.
                            ZlpIOHelper.DeleteFile(databaseFilePath);
                            ZlpIOHelper.MoveFile(backupDatabaseFilePath, databaseFilePath, false);
                        },
                        log, "Error while restoring backup database", 5, databaseFilePath);
                }
                // The index is moved back only if it had been moved aside; any freshly extracted
                // Index is deleted first to free the name.
                if (indexBackedUp)
                {
                    log?.Info($"Recreating {indexDirectoryPath} ...");
                    if (ZlpIOHelper.DirectoryExists(indexDirectoryPath))
                    {
                        ZlpIOHelper.DeleteDirectory(indexDirectoryPath, true);
                    }
                    log?.Info($"Restoring backup index files...");
                    ZlpIOHelper.MoveDirectory(backupIndexDirectoryPath, indexDirectoryPath, false);
                }
                // Rethrowing lets RestoreV2 log the error and return false.
                throw;
            }
        }

        /// <summary>
        /// Update settings file.
        /// </summary>
        /// <param name="everDocLibraryFolder"></param>
        private static void UpdateSettingsFile(IAbLog log, string everDocLibraryFolder)
        {
            // The settings file location comes from a helper keyed on fixed names and does not
            // depend on the data folder being restored.
            string settingsFilePath = ApplicationPathHelper.GetApplicationJsonSettingsPath("Obrotia", "EverDoc");
            var settings            = new AppSettings(settingsFilePath);
            try
            {
                if (ZlpIOHelper.FileExists(settingsFilePath))
                {
                    // An existing file is loaded so that its other settings keep their values; if
                    // Load returns null, the new instance built from the path is saved instead.
                    settings = AppSettings.Load(settingsFilePath) ?? settings;
                }

                settings.LibraryFolder = everDocLibraryFolder;
                settings.Save();
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so a restore continues even when the settings
                // cannot be written.
                log?.Error("Loading settings failed!", e);
            }
        }

        /// <summary>
        /// Modify the LibraryMap to the new path
        /// </summary>
        /// <param name="indexDirectoryPath"></param>
        /// <param name="oldEverDocLibraryPath"></param>
        /// <param name="newEverDocLibraryPath"></param>
        private static void UpdateLibraryMap(IAbLog log, string indexDirectoryPath, string oldEverDocLibraryPath, string newEverDocLibraryPath)
        {
            // Both the main and the backup map are rewritten with the same prefixes, and a missing
            // file is skipped. Callers pass lowercased paths, which matters because stored paths
            // are lowercased before matching.
            log?.Info("Updating LibraryMap...");
            string libraryMapPath = ZlpPathHelper.Combine(indexDirectoryPath, _libraryMapFileString);
            string backupMapPath  = ZlpPathHelper.Combine(indexDirectoryPath, _libraryBackupMapFileString);

            if (ZlpIOHelper.FileExists(libraryMapPath))
            {
                UpdateDocumentFilePaths(libraryMapPath, oldEverDocLibraryPath, newEverDocLibraryPath);
            }

            if (ZlpIOHelper.FileExists(backupMapPath))
            {
                UpdateDocumentFilePaths(backupMapPath, oldEverDocLibraryPath, newEverDocLibraryPath);
            }
        }

        /// <summary>
        /// Each stored path is lowercased before matching, so a matched path is saved wholly in
        /// lowercase, e.g. old d:\lib and new c:\data\printlibrary turn D:\Lib\sub\A.pdf into
        /// c:\data\printlibrary\sub\a.pdf. Unmatched paths keep their case, and every occurrence of
        /// the old prefix is replaced, not only a leading one.
        /// </summary>
        private static void UpdateDocumentFilePaths(string filePath, string oldEverDocLibraryPath, string newEverDocLibraryPath)
        {
            var map = SerializationHelper.JsonDeserializeFromFile<Dictionary<int, string>>(filePath);
            // Updates go to a copy, so the dictionary being enumerated stays unmodified during the
            // loop.
            var dic = map.ToDictionary(entry => entry.Key, entry => entry.Value);
            foreach (int docID in map.Keys)
            {
                string filePathLower = dic[docID].ToLower();
                if (filePathLower.Contains(oldEverDocLibraryPath))
                {
                    dic[docID] = filePathLower.Replace(oldEverDocLibraryPath, newEverDocLibraryPath);
                }
            }
            SerializationHelper.JsonSerializeToFile(dic, filePath);
        }

        /// <summary>
        /// Create a zip progress listener.
        /// </summary>
        /// <param name="zip"></param>
        /// <param name="pb"></param>
        private static void CreateZipProgressListener(ZipFile zip, ProgressBar pb)
        {
            if (pb != null)
            {
                zip.ExtractProgress += (sender, args) =>
                {
                    // Same percentage and repaint technique as during backup, applied to
                    // extraction: 45 of 90 entries sets the bar to 50.
                    if (args.EventType == ZipProgressEventType.Extracting_AfterExtractEntry
                        && args.EntriesExtracted > 0
                        && args.EntriesTotal > 0)
                    {
                        pb.Value = args.EntriesExtracted * 100d / args.EntriesTotal;
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
                    }
                };
            }
        }

        /// <summary>
        /// Compares the combined default path case-insensitively, e.g. data folder C:\Data gives
        /// C:\Data\PrintLibrary, which matches c:\data\printlibrary; any other spelling of the same
        /// folder, such as one with a trailing separator, counts as custom.
        /// </summary>
        private static bool IsEverDocLibraryinDefaultFolder(string appdataPath, string currentEverDocLibraryPath)
        {
            string defaultEverDocLibraryPath = ZlpPathHelper.Combine(appdataPath, _defaultLibraryFolderString);
            string lowerCaseLibraryPath = currentEverDocLibraryPath.ToLower();
            return defaultEverDocLibraryPath.ToLower().Equals(lowerCaseLibraryPath);
        }

        private static Configuration GetConfiguration(IAbLog log, ZipFile zip)
        {
            if (zip.ContainsEntry(_configFileString))
            {
                ZipEntry configEntry = zip[_configFileString];

                using (var ms = new MemoryStream())
                {
                    configEntry.Extract(ms);
                    ms.Position = 0;

                    // Decoded as ISO-8859-1, a single-byte encoding in which every byte maps to a
                    // character, so reading the text itself cannot fail.
                    string strConfig = new StreamReader(ms, Encoding.GetEncoding("ISO-8859-1")).ReadToEnd();
                    try
                    {
                        // A V1 config holding a plain path fails here, and the null result sends
                        // the archive to RestoreV1.
                        return SerializationHelper.XmlDeserializeFromString<Configuration>(strConfig);
                    }
                    catch (Exception e)
                    {
                        log?.Error("Error while checking configuration file in backup", e);
                        return null;
                    }
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Rewrites the library data source folder and the paths of its documents, then returns the
        /// old prefix it used. When oldEverDocLibraryPath is null, it is taken, lowercased, from
        /// the stored folder. Each document path is lowercased before replacing, so D:\Lib\a.pdf
        /// with old d:\lib and new e:\docs becomes e:\docs\a.pdf.
        /// </summary>
        private static string UpdateDatabase(IAbLog log, string databaseFilePath, string oldEverDocLibraryPath, string newEverDocLibraryPath)
        {
            log?.Info($"Updating database...");
            if (!ZlpIOHelper.FileExists(databaseFilePath))
            {
                log?.Info($"Could not find database ({databaseFilePath})");
                // A missing database throws instead of returning; in AdaptToChangedLibraryPath
                // that triggers the rollback.
                throw new FileNotFoundException($"Could not find database ({databaseFilePath})");
            }

            // This sets a static, process-wide dialect for DapperExtensions, so it also applies to
            // any later DapperExtensions calls in the process.
            global::DapperExtensions.DapperExtensions.SqlDialect = new SqliteDialect();

            log?.Info($"Connecting to database...({databaseFilePath})");
            using (var conn = new SQLiteConnection("Data Source=" + databaseFilePath + ";Version=3;Pooling=True;Max Pool Size=100;"))
            {
                log?.Info($"Connected. Updating dataSource...");

                DataSource ds = DbDataSourceOperations.FindOneBySourceType(DataSourceType.EverDocLibrary, conn);
                oldEverDocLibraryPath ??= ds.Folder.ToLower();
                ds.Folder     = newEverDocLibraryPath;
                DbDataSourceOperations.Update(ds, conn);

                log?.Info($"Updating documents...");
                // GetList reads every document, and the filter runs in memory, keeping only
                // documents that belong to the library data source.
                IEnumerable<Document> docList = conn.GetList<Document>().Where(doc => doc.DataSourceID == ds.Guid);
                foreach (Document doc in docList)
                {
                    doc.Path = doc.Path.ToLower().Replace(oldEverDocLibraryPath, newEverDocLibraryPath);
                    DbDocumentOperations.Update(doc, conn);
                }
            }

            log?.Info($"Finished updating database.");
            return oldEverDocLibraryPath;
        }

        /// <summary>
        /// Store only data, without directory.
        /// </summary>
        /// <param name="zip"></param>
        /// <param name="sourceDirectory"></param>
        /// <param name="targetDirectory"></param>
        private static void StoreDirectory(ZipFile zip, ZlpDirectoryInfo sourceDirectory, string targetDirectory)
        {
            // Files are added under targetDirectory, and each subfolder recurses with its name
            // appended, so sub\a.pdf in the library becomes PrintLibrary/sub/a.pdf; folders with
            // no files anywhere below them produce no entries and are not restored.
            ZlpDirectoryInfo[] subDirs = sourceDirectory.GetDirectories();
            foreach (var file in sourceDirectory.GetFiles())
            {
                zip.AddFile(file.FullName, targetDirectory);
            }

            foreach (var subDir in subDirs)
            {
                StoreDirectory(zip, subDir, targetDirectory + "/" + subDir.Name);
            }
        }
    }

    /// <summary>
    /// Serialized as XML into the config entry; XmlSerializer needs the public parameterless
    /// constructor, and it reads and writes the public properties.
    /// </summary>
    public class Configuration
    {
        public Configuration()
        {

        }

        public BackupVersion BackupVersion { get; set; }
        public string EverDocLibraryPath { get; set; }
        public bool IsCustomPath { get; set; }
    }

    /// <summary>
    /// Unknown is the default value, so a config without a BackupVersion element deserializes to it
    /// and Restore throws.
    /// </summary>
    public enum BackupVersion
    {
        Unknown,
        V1,
        V2,
    }
}
