// Stand-in for AbDefault.ViewModel.ViewModels.Settings.SettingsViewModelBase of the maker's AbDefault
// library: the base of an application's settings view model, with the command that collects system
// information for support.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Input;
using AbCommons.Commands;
using AbCommons.Helper;
using AbCommons.Interfaces;
using AbCommons.Models;
using AbCommons.ViewModels;
using AbLog.Commons.Interfaces;

namespace AbDefault.ViewModel.ViewModels.Settings
{
    public class SettingsViewModelBase : BaseViewModel
    {
        protected readonly AbLanguage.Language _language;
        private readonly IAbLog _baseLog;
        private readonly string _userEmail;

        /// <summary>
        /// <paramref name="userEmail"/> is the registered user (null: none); <paramref name="additionalLogFiles"/>
        /// (may be null) are the first entries of AdditionalLogFiles.
        /// </summary>
        public SettingsViewModelBase(AppInformation appInformation, ISettings settings, IAbLog log, AbLanguage.Language language, string userEmail, IEnumerable<string> additionalLogFiles)
        {
            AppInformation = appInformation;
            _baseLog = log;
            _language = language;
            _userEmail = userEmail;
            AdditionalLogFiles = additionalLogFiles == null ? new List<string>() : new List<string>(additionalLogFiles);
            CollectSystemInformationCommand = new RelayCommand(_ => CollectSystemInformation());
        }

        protected AppInformation AppInformation { get; }

        /// <summary>Files that go into SystemInformation.zip besides the application's logs and settings.</summary>
        protected List<string> AdditionalLogFiles { get; }

        /// <summary>Writes SystemInformation.zip to the desktop.</summary>
        public ICommand CollectSystemInformationCommand { get; }

        private void CollectSystemInformation()
        {
            var dataFolder = ApplicationPathHelper.GetApplicationLocalAppDataPath(AppInformation);
            var files = new List<string>();
            if (Directory.Exists(dataFolder))
            {
                files.AddRange(Directory.GetFiles(dataFolder, "*.log"));
            }
            files.Add(ApplicationPathHelper.GetApplicationJsonSettingsPath(AppInformation));
            files.AddRange(AdditionalLogFiles);

            var zipPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "SystemInformation.zip");
            _baseLog?.Info($"Collecting system information into '{zipPath}'...");
            try
            {
                using (var zip = new ZipArchive(new FileStream(zipPath, FileMode.Create), ZipArchiveMode.Create))
                {
                    using (var writer = new StreamWriter(zip.CreateEntry("SystemInformation.txt").Open(), Encoding.UTF8))
                    {
                        writer.WriteLine($"Product: {AppInformation.ProductName} {AppInformation.Version:0.00} ({AppInformation.Purpose})");
                        writer.WriteLine($"Registered user: {_userEmail ?? "none"}");
                        writer.WriteLine($"Language: {_language?.SelectedLanguage.LanguageName}");
                        writer.WriteLine($"Operating system: {Environment.OSVersion}, {(Environment.Is64BitOperatingSystem ? 64 : 32)}-bit");
                        writer.WriteLine($".NET runtime: {Environment.Version}");
                        writer.WriteLine($"Collected: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                    }
                    foreach (var file in new HashSet<string>(files, StringComparer.OrdinalIgnoreCase))
                    {
                        if (!File.Exists(file))
                        {
                            continue;
                        }
                        using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        using (var entry = zip.CreateEntry(Path.GetFileName(file)).Open())
                        {
                            source.CopyTo(entry);
                        }
                    }
                }
            }
            catch (IOException e)
            {
                _baseLog?.Error("Collecting system information failed.", e);
            }
        }
    }
}
