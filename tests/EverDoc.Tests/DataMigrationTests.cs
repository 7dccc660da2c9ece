/*
 * Runs the data migration program's Main in a temporary home that holds data in the old layout,
 * then reads back what it left in the new local folder. Old XML settings are placed in the new
 * folder, while the sorting file, database and index files are placed in the old roaming folder.
 * Each test then checks one rule: settings conversion with defaults, JSON settings that already
 * exist, which files are copied, and whether the local folder is first moved aside, which depends
 * on the "-install" switch.
 */
using System.IO;
using System.Linq;
using EverDocCommons.Model;
using EverDocCommons.Model.Enums;
using Xunit;

namespace EverDoc.Tests
{
    /// <summary>The jobs of 004, run through its Main on old data made in a temporary home.</summary>
    public class DataMigrationTests
    {
        /// <summary>
        /// The new folder is under Local and the old one under Roaming, and their last names differ
        /// in case ("EverDoc" against "Everdoc"). On a case-sensitive file system these are two
        /// different names.
        /// </summary>
        private static string NewFolder(TempHome home) => Path.Combine(home.Local, "Obrotia", "EverDoc");
        private static string OldFolder(TempHome home) => Path.Combine(home.Roaming, "Obrotia", "Everdoc");

        /// <summary>
        /// Writes the old settings as one XML document of Key/Value entries into the new folder,
        /// named "Everdoc.settings.xml". Keys and values are pasted in without escaping, so they
        /// must not contain '&lt;' or '&amp;'.
        /// </summary>
        private static void WriteOldSettings(TempHome home, params (string Key, string Value)[] entries)
        {
            Directory.CreateDirectory(NewFolder(home));
            var xml = "<Settings>" + string.Concat(entries.Select(e =>
                $"<SettingEntry><Key>{e.Key}</Key><Value>{e.Value}</Value></SettingEntry>")) + "</Settings>";
            File.WriteAllText(Path.Combine(NewFolder(home), "Everdoc.settings.xml"), xml);
        }

        [Fact]
        public void OldXmlSettingsBecomeJsonSettingsWithDefaultsForMissingKeys()
        {
            using var home = new TempHome();
            // Every value is given as text in the old form: "1" and "0" for the flags, and "JPG"
            // for the format, which the asserts expect to read back as ScanFileFormat.JPEG.
            WriteOldSettings(home, ("QueryInterval", "90"), ("OcrEmbeddedImages", "1"),
                ("SelectedFileFormat", "JPG"), ("LibraryFolder", "/docs/lib"), ("CreateDesktopLink", "0"));

            EverDocDataMigration.Program.Main(new[] { "-install" });

            var settings = AppSettings.Load(Path.Combine(NewFolder(home), "settings.json"));
            Assert.Equal(90, settings.QueryInterval);
            Assert.True(settings.OcrEmbeddedImages);
            Assert.Equal(ScanFileFormat.JPEG, settings.SelectedFileFormat);
            Assert.Equal("/docs/lib", settings.LibraryFolder);
            Assert.False(settings.CreateDesktopLink);
            // None of these three keys appear in the XML, so they are expected at their defaults:
            // 238 for the width and true for both dialog flags.
            Assert.Equal(238, settings.MainContentWidth);
            Assert.True(settings.ShowRescanDialog);
            Assert.True(settings.ShowMigrationDialog);
        }

        [Fact]
        public void ExistingJsonSettingsAreLeftAlone()
        {
            using var home = new TempHome();
            WriteOldSettings(home, ("QueryInterval", "90"));
            var jsonPath = Path.Combine(NewFolder(home), "settings.json");
            File.WriteAllText(jsonPath, "{\"QueryInterval\": 45}");

            EverDocDataMigration.Program.Main(new[] { "-install" });

            // The comparison is on the exact text, so the file must not even be rewritten with
            // defaults added.
            Assert.Equal("{\"QueryInterval\": 45}", File.ReadAllText(jsonPath));
        }

        [Fact]
        public void SortingDatabaseAndTopLevelIndexFilesAreCopiedFromTheOldFolder()
        {
            using var home = new TempHome();
            Directory.CreateDirectory(Path.Combine(OldFolder(home), "database"));
            Directory.CreateDirectory(Path.Combine(OldFolder(home), "Index", "sub"));
            File.WriteAllText(Path.Combine(OldFolder(home), "sorting.json"), "[]");
            File.WriteAllText(Path.Combine(OldFolder(home), "database", "everdoc.s3db"), "db");
            File.WriteAllText(Path.Combine(OldFolder(home), "Index", "documents.idx"), "idx");
            File.WriteAllText(Path.Combine(OldFolder(home), "Index", "sub", "deep.idx"), "deep");

            EverDocDataMigration.Program.Main(new[] { "-install" });

            Assert.Equal("[]", File.ReadAllText(Path.Combine(NewFolder(home), "sorting.json")));
            // The old "database" folder is expected to arrive as "Database", with a capital D.
            Assert.Equal("db", File.ReadAllText(Path.Combine(NewFolder(home), "Database", "everdoc.s3db")));
            Assert.Equal("idx", File.ReadAllText(Path.Combine(NewFolder(home), "Index", "documents.idx")));
            // Only the files directly inside Index are copied; the "sub" folder and its "deep.idx"
            // must not appear.
            Assert.False(Directory.Exists(Path.Combine(NewFolder(home), "Index", "sub")));
            // The source stays in place, so this is a copy and not a move.
            Assert.True(File.Exists(Path.Combine(OldFolder(home), "sorting.json")));
        }

        [Fact]
        public void WithoutInstallTheLocalFolderIsMovedAsideFirst()
        {
            using var home = new TempHome();
            WriteOldSettings(home, ("QueryInterval", "90"));
            File.WriteAllText(Path.Combine(NewFolder(home), "marker.txt"), "x");

            EverDocDataMigration.Program.Main(new string[0]);

            Assert.False(File.Exists(Path.Combine(NewFolder(home), "marker.txt")));
            // Single() requires exactly one backup folder under "EverDoc_Old". Its name is not
            // checked.
            var backup = Directory.GetDirectories(Path.Combine(home.Local, "Obrotia", "EverDoc_Old")).Single();
            Assert.Equal("x", File.ReadAllText(Path.Combine(backup, "marker.txt")));
            // the old settings moved aside with the folder are still converted
            Assert.Equal(90, AppSettings.Load(Path.Combine(NewFolder(home), "settings.json")).QueryInterval);
        }

        [Fact]
        public void WithInstallTheLocalFolderStays()
        {
            using var home = new TempHome();
            Directory.CreateDirectory(NewFolder(home));
            File.WriteAllText(Path.Combine(NewFolder(home), "marker.txt"), "x");

            // The upper-case switch must still count as "-install", so the switch is matched
            // without regard to case.
            EverDocDataMigration.Program.Main(new[] { "-INSTALL" });

            Assert.True(File.Exists(Path.Combine(NewFolder(home), "marker.txt")));
            Assert.False(Directory.Exists(Path.Combine(home.Local, "Obrotia", "EverDoc_Old")));
        }

        [Fact]
        public void AppSettingsLoadKeepsTheDefaultsOfOmittedKeysAndSavesBack()
        {
            using var home = new TempHome();
            var path = Path.Combine(home.Root, "settings.json");
            File.WriteAllText(path, "{\"LibraryFolder\": \"/lib\"}");

            // The JSON names only LibraryFolder, so every other property must keep its default.
            // Here that is MinimumInterval, true and an empty scanner list.
            var settings = AppSettings.Load(path);
            Assert.Equal("/lib", settings.LibraryFolder);
            Assert.Equal(CommonsAppConstants.MinimumInterval, settings.QueryInterval);
            Assert.True(settings.ShowMobileFeatureIntroduction);
            Assert.Empty(settings.FavoriteScanners);

            settings.QueryInterval = 77;
            // Save takes no path, so it must write back to the file that Load read; the fresh Load
            // on the next line checks this.
            settings.Save();
            Assert.Equal(77, AppSettings.Load(path).QueryInterval);
        }
    }
}
