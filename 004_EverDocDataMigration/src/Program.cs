/*
 * Moves the application's data from old locations into a per-user local folder: the XML settings
 * file is converted into an AppSettings file, and the sorting file, the database file and the
 * index files are copied from the roaming folder. Main first sets the shared static paths. Unless
 * "-install" is passed, Main then moves the existing local folder into a timestamped backup and
 * points the old-settings folder at that backup. After that it runs the four migration steps in a
 * fixed order. Each step skips itself when its target already exists or its source is missing, and
 * catches and logs its own errors. Every message is appended to a text log.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml.Linq;
using ZetaLongPaths;
using AbCommons.Helper;
using EverDocCommons.Model;
using EverDocCommons.Model.Enums;

namespace EverDocDataMigration
{
    public static class Program
    {
        /// <summary>
        /// These are the keys of the SettingEntry elements in the old XML settings file, and
        /// GetValue matches them exactly and case-sensitively against each entry's Key text.
        /// </summary>
        public const string ShowRescanDialogSetting = "ShowRescanDialog";
        public const string DefaultPrinterSetting = "DefaultPrinter";
        public const string QueryIntervalSetting = "QueryInterval";
        public const string IsAutomaticUpdateEnabledSetting = "IsAutomaticUpdateEnabled";
        public const string DownloadMobileDocumentsAtStartupSetting = "DownloadMobileDocumentsAtStartup";
        public const string UsePhysicalPrinterSetting = "UsePhysicalPrinter";
        public const string CreateDesktopLinkSetting = "CreateDesktopLink";
        public const string MainContentWidthSetting = "MainContentWidth";
        public const string LibraryFolderSetting = "LibraryFolder";
        public const string DetailContentWidthSetting = "DetailContentWidth";
        public const string SelectedFileFormatSetting = "SelectedFileFormat";
        public const string OcrEmbeddedImagesSetting = "OcrEmbeddedImages";
        public const string MobileTargetDataSourceSetting = "MobileTargetDataSource";
        public const string ShowMobileFeatureIntroductionSetting = "ShowMobileFeatureIntroduction";
        public const string MobileUUIDSetting = "Mobile_UUID";
        /// <summary>
        /// All migration steps share these fields, and Main sets them before any step runs.
        /// _appDataPath is the roaming source of the sorting file, database and index, and
        /// _localAppDataPath is the target. _oldSettingsFolderPath starts equal to the target and
        /// is switched to the backup folder when the local folder is moved.
        /// </summary>
        private static string _appDataPath;
        private static string _localAppDataPath;
        private static string _oldSettingsFolderPath;

        /// <summary>
        /// The file names are the same at source and target; only the folders differ.
        /// </summary>
        private static readonly string _sortingFileName = "sorting.json";
        private static readonly string _databaseFileName = "everdoc.s3db";
        private static readonly string _oldSettingsFileName = "Everdoc.settings.xml";

        public static void Main(string[] args)
        {
            try
            {
                // The roaming path is built here from the system folder, while the local path
                // comes from the helper. If either call throws, the error is logged and Main goes
                // on with whatever fields were already set.
                _appDataPath = ZlpPathHelper.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Obrotia", "Everdoc");
                _localAppDataPath = ApplicationPathHelper.GetApplicationLocalAppDataPath("Obrotia", "EverDoc");
                _oldSettingsFolderPath = _localAppDataPath;
            }
            catch (Exception e)
            {
                Log("Error while initializing paths: " + e.Message);
            }

            // The flag is matched case-insensitively, so "-INSTALL" counts too. With the flag
            // present, no backup is made and the old settings file is looked for in the local
            // folder itself.
            if (!args.Any(a => a.ToLower().Equals("-install")))
            {
                string backupPath = ZlpPathHelper.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Obrotia", "EverDoc_Old");
                if (!ZlpIOHelper.DirectoryExists(backupPath))
                {
                    ZlpIOHelper.CreateDirectory(backupPath);
                }

                // The backup folder is named after the current local time in
                // year_month_day_hour_minute_second form, where hh is the 12-hour clock.
                var date = DateTime.Now.ToString("yyyy_MM_dd_hh_mm_ss");
                string newPath = ZlpPathHelper.Combine(backupPath, date);

                // This moves the whole local folder into the timestamped backup, so the steps
                // below find no new settings, sorting file, database or index there and rebuild
                // them from the old locations; the old settings file is read from the backup. If
                // this throws, the exception is not caught here and no migration step runs.
                ZlpIOHelper.MoveDirectory(_localAppDataPath, newPath, false);
                // From here on, MigrateSettingFile reads Everdoc.settings.xml from the backup
                // copy.
                _oldSettingsFolderPath = newPath;
            }

            // Each step catches and logs its own exceptions, so all four run in this order
            // whatever the earlier ones did.
            MigrateSettingFile();
            MigrateSortingFile();
            MigrateDataBase();
            MigrateIndex();

            return;
        }

        /// <summary>
        /// The new settings are written only when no file exists at the helper's target path and
        /// the old XML file can be loaded. Every outcome, including failure, is logged, and nothing
        /// is thrown.
        /// </summary>
        private static void MigrateSettingFile()
        {
            try
            {
                String targetFilePath = ApplicationPathHelper.GetApplicationJsonSettingsPath("Obrotia", "EverDoc");

                if (ZlpIOHelper.FileExists(targetFilePath))
                {
                    Log("Skipping conversion as new settings file already exists.");
                    return;
                }

                string oldSettingsFilePath = ZlpPathHelper.Combine(_oldSettingsFolderPath, _oldSettingsFileName);
                if (!ZlpIOHelper.FileExists(oldSettingsFilePath))
                {
                    Log("Skipping conversion as old settings file does not exists.");
                    return;
                }

                var oldSettings = ReadOldSettingsFile(oldSettingsFilePath);

                if (oldSettings == null)
                {
                    Log("Skipping conversion as old settings file could not be opened.");
                    return;
                }

                // A boolean setting becomes true only when its stored text is exactly "1", so
                // "true" gives false. A Value element that is present but empty yields "", which
                // makes double.Parse or int.Parse throw; the catch below logs that and no settings
                // are saved. Numbers are parsed with the current culture.
                var appSettings = new AppSettings(targetFilePath)
                {
                    CreateDesktopLink = GetValue(oldSettings, CreateDesktopLinkSetting, "1") == "1",
                    DefaultPrinter = GetValue(oldSettings, DefaultPrinterSetting, ""),
                    DetailContentWidth = double.Parse(GetValue(oldSettings, DetailContentWidthSetting, "238")),
                    DownloadMobileDocumentsAtStartup = GetValue(oldSettings, DownloadMobileDocumentsAtStartupSetting, "1") == "1",
                    IsAutomaticUpdateEnabled = GetValue(oldSettings, IsAutomaticUpdateEnabledSetting, "1") == "1",
                    LibraryFolder = GetValue(oldSettings, LibraryFolderSetting, ZlpPathHelper.Combine(
                        ApplicationPathHelper.GetApplicationLocalAppDataPath("Obrotia", "EverDoc"), "PrintLibrary")),
                    MainContentWidth = double.Parse(GetValue(oldSettings, MainContentWidthSetting, "238")),
                    MobileTargetDataSource = GetValue(oldSettings, MobileTargetDataSourceSetting, null),
                    Mobile_UUID = GetValue(oldSettings, MobileUUIDSetting, null),
                    OcrEmbeddedImages = GetValue(oldSettings, OcrEmbeddedImagesSetting, "0") == "1",
                    QueryInterval = int.Parse(GetValue(oldSettings, QueryIntervalSetting, "30")),
                    SelectedFileFormat = ConvertToScanFileFormat(oldSettings),
                    ShowMobileFeatureIntroduction = GetValue(oldSettings, ShowMobileFeatureIntroductionSetting, "1") == "1",
                    ShowRescanDialog = GetValue(oldSettings, ShowRescanDialogSetting, "1") == "1",
                    UsePhysicalPrinter = GetValue(oldSettings, UsePhysicalPrinterSetting, "1") == "1",
                    ShowMigrationDialog = true
                };

                // Save runs only after every value above has been converted without error.
                appSettings.Save();
                return;
            }
            catch (Exception e)
            {
                Log("Error while migrating setting file: " + e.Message);
                return;
            }
        }

        /// <summary>
        /// Copies sorting.json from the roaming folder into the local folder. The copy allows
        /// overwriting, but it is only reached when no target file exists.
        /// </summary>
        private static void MigrateSortingFile()
        {
            try
            {
                string targetFilePath = ZlpPathHelper.Combine(_localAppDataPath, _sortingFileName);
                if (ZlpIOHelper.FileExists(targetFilePath))
                {
                    Log("Skipping move of sorting.json as new file already exists.");
                    return;
                }

                string sourcePath = ZlpPathHelper.Combine(_appDataPath, _sortingFileName);
                if (!ZlpIOHelper.FileExists(sourcePath))
                {
                    Log("Skipping move of sorting.json as old file does not exist. " + sourcePath);
                    return;
                }

                // The local folder may have just been moved aside, so it is created first.
                ZlpIOHelper.CreateDirectory(_localAppDataPath);
                Log("Copy sorting.json");
                ZlpIOHelper.CopyFile(sourcePath, targetFilePath, true);
            }
            catch (Exception e)
            {
                Log("Error while migrating sorting.json: " + e.Message);
            }
        }

        /// <summary>
        /// Only the everdoc.s3db file is copied, from the roaming "database" folder into the local
        /// "Database" folder. The skip test checks for that file, not for the folder.
        /// </summary>
        private static void MigrateDataBase()
        {
            try
            {
                string targetDatabaseFolder = ZlpPathHelper.Combine(_localAppDataPath, "Database");

                if (ZlpIOHelper.FileExists(ZlpPathHelper.Combine(targetDatabaseFolder, _databaseFileName)))
                {
                    Log("Skipping migration of database as new file already exists.");
                    return;
                }

                string sourceDatabaseDir = ZlpPathHelper.Combine(_appDataPath, "database");
                if (!ZlpIOHelper.DirectoryExists(sourceDatabaseDir))
                {
                    Log("Skipping migration of database as old database folder does not exist. " + sourceDatabaseDir);
                    return;
                }

                if (!ZlpIOHelper.DirectoryExists(targetDatabaseFolder))
                {
                    Log("Creating new database folder (" + targetDatabaseFolder + ")");
                    ZlpIOHelper.CreateDirectory(targetDatabaseFolder);
                }

                Log("Copy database");
                // Overwrite is false, so an existing target file would make this throw. The check
                // above rules that out unless the file appears in between.
                ZlpIOHelper.CopyFile(ZlpPathHelper.Combine(sourceDatabaseDir, _databaseFileName),
                    ZlpPathHelper.Combine(targetDatabaseFolder, _databaseFileName), false);

                return;
            }
            catch (Exception e)
            {
                Log("Error while migrating database: " + e.Message);
                return;
            }
        }

        /// <summary>
        /// Unlike the database step, the skip test here is on the folder, so an existing Index
        /// folder, even an empty one, prevents any copy.
        /// </summary>
        private static void MigrateIndex()
        {
            try
            {
                string targetIndexFolder = ZlpPathHelper.Combine(_localAppDataPath, "Index");

                if (ZlpIOHelper.DirectoryExists(targetIndexFolder))
                {
                    Log("Skipping migration of Index as new folder already exists.");
                    return;
                }

                string sourceIndexFolder = ZlpPathHelper.Combine(_appDataPath, "Index");
                if (!ZlpIOHelper.DirectoryExists(sourceIndexFolder))
                {
                    Log("Skipping migration of Index as old folder does not exists. " + sourceIndexFolder);
                    return;
                }

                if (!ZlpIOHelper.DirectoryExists(targetIndexFolder))
                {
                    Log("Creating new index folder (" + targetIndexFolder + ")");
                    ZlpIOHelper.CreateDirectory(targetIndexFolder);
                }

                Log("Copy index files");
                // Each file returned for the source folder is copied under its own name. Overwrite
                // is false, so a name clash throws, ends the loop and is logged.
                foreach (var indexFile in ZlpIOHelper.GetFiles(sourceIndexFolder, "*.*"))
                    ZlpIOHelper.CopyFile(indexFile.FullName, ZlpPathHelper.Combine(targetIndexFolder, indexFile.Name), false);

                return;
            }
            catch (Exception e)
            {
                Log("Error while migrating index: " + e.Message);
                return;
            }
        }

        /// <summary>
        /// Only the exact, case-sensitive name "JPG" that the old scan screen stored gives JPEG; a
        /// missing value or any other text gives PDF.
        /// </summary>
        private static ScanFileFormat ConvertToScanFileFormat(XDocument oldSettings)
        {
            var oldFormat = GetValue(oldSettings, SelectedFileFormatSetting, null);
            return (oldFormat == null) ? ScanFileFormat.PDF :
                (oldFormat.Equals("JPG") ? ScanFileFormat.JPEG :
                  ScanFileFormat.PDF);
        }

        /// <summary>
        /// Returns null both when the file is missing and when opening or parsing fails, so callers
        /// need only a null check.
        /// </summary>
        private static XDocument ReadOldSettingsFile(string file)
        {
            try
            {
                if (!ZlpIOHelper.FileExists(file))
                {
                    return null;
                }

                // The handle shares read and write access, so the file can still be opened while
                // another process has it open for writing. The using declarations dispose the
                // reader, stream and handle in reverse order when the method returns.
                using var hFile = ZlpIOHelper.CreateFileHandle(
                    file,
                    ZetaLongPaths.Native.CreationDisposition.OpenExisting,
                    ZetaLongPaths.Native.FileAccess.GenericRead,
                    ZetaLongPaths.Native.FileShare.Read | ZetaLongPaths.Native.FileShare.Write);

                using var stream = new FileStream(hFile, FileAccess.Read);
                using var sr = new StreamReader(stream, Encoding.UTF8);

                // A malformed document throws here and becomes a null result through the catch.
                return XDocument.Load(sr);
            }
            catch (Exception e)
            {
                Log("Error while reading old settings file: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the Value text of the first SettingEntry under the root whose Key text equals
        /// key. The default is returned when the document, root, entry or Value element is missing,
        /// or when lookup throws. For example, an entry with Key QueryInterval and Value 45 gives
        /// "45", and without that entry the caller's "30" comes back.
        /// </summary>
        private static string GetValue(XDocument doc, string key, string defaultValue)
        {
            try
            {
                if (doc != null && doc.Root != null)
                {
                    var setting = doc.Root.Elements("SettingEntry").FirstOrDefault(x =>
                    {
                        var xElement = x.Element("Key");
                        return xElement != null && xElement.Value == key;
                    });
                    if (setting != null)
                    {
                        var valueElement = setting.Element("Value");
                        if (valueElement != null)
                        {
                            return valueElement.Value;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log("Error while getting setting value " + key + ": " + e.Message);
            }
            return defaultValue;
        }

        /// <summary>
        /// Appends one timestamped line per call to EverDocSettingsConverter.txt, opening and
        /// closing the file each time. If logging fails, the error goes to the console and nothing
        /// is thrown, so callers inside catch blocks never fail a second time.
        /// </summary>
        private static void Log(string msg)
        {
            try
            {
                var path = ZlpPathHelper.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Obrotia", "Everdoc");

                if (!ZlpIOHelper.DirectoryExists(path))
                {
                    ZlpIOHelper.CreateDirectory(path);
                }

                using var sw = new StreamWriter(ZlpPathHelper.Combine(path, "EverDocSettingsConverter.txt"), true);
                // Each entry ends with "\n" alone rather than the platform newline.
                sw.Write(string.Format("{0} - {1}\n", DateTime.Now, msg));

                sw.Flush();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while logging setting conversion");
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }
    }
}
