/*
 * Runs a WPF desktop app on top of the `AbstractApplication` framework, filling in its startup
 * hooks: the app information with fixed feature flags, single-instance registration, a log file,
 * JSON settings, command-line checks and the main window. `EvaluateCommandLineParameters` stores
 * two folder paths in instance fields, and `CreateMainWindow` passes them to the one
 * `ImportExport` screen of a wizard window. If the window were built before the arguments were
 * read, that screen would get empty strings.
 */
using System;
using System.Windows;

using AbCommons;
using AbCommons.Factories;
using AbCommons.Helper;
using AbCommons.Interfaces;
using AbCommons.Models;

using AbWizard;
using AbWizard.Screens;
using AbDefault;
using AbDefault.ViewModel.Commands;

using EverDocBackup.View.Views;

using EverDocCommons.Model;

using ZetaLongPaths;

namespace EverDocBackup
{
    public partial class App : AbstractApplication
    {
        /// <summary>
        /// The `as` cast yields null rather than throwing if the base class holds settings of
        /// another type.
        /// </summary>
        public static AppSettings Settings => AbDefault.AbstractApplication.Settings as AppSettings;

        /// <summary>
        /// Stays empty until `EvaluateCommandLineParameters` accepts the arguments; then it holds
        /// the first user argument.
        /// </summary>
        private string _everDocLocalAppDataFolder = String.Empty;
        /// <summary>
        /// Holds the second user argument once the command line has been accepted.
        /// </summary>
        private string _everDocLibraryFolder = String.Empty;

        protected override AppInformation CreateAppInformation()
        {
            // The factory result is passed through `EvaluateCompilerFeatureFlags`, so the flags
            // set there override whatever the factory produced.
            return EvaluateCompilerFeatureFlags(AppInformationFactory.Create(EverDoc.Properties.Settings.Default.Properties));
        }

        protected override bool InitializeSingleInstance()
        {
            return SingleInstance.Register("Obrotia.EverDocBackup", new ShowApplicationCommand(), true);
        }

        protected override void InitializeLogger(AppInformation appInformation)
        {
            // The log file sits in this application's own local app data folder, not in the
            // EverDoc folder passed on the command line.
            string logPath = ZlpPathHelper.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(appInformation), "EverDocBackup.log");

            // This reads the static `AppInformation` rather than the `appInformation` parameter;
            // the two branches differ only in the log level.
            if (AbstractApplication.AppInformation.DebugMode)
            {
                AbstractApplication.Log = new AbLog.Log(appInformation, AbCoreInfo.VersionFormatted, AbLog.Commons.Enumerations.AbLogLevel.Debug, logPath, 50);
            }
            else
            {
                AbstractApplication.Log = new AbLog.Log(appInformation, AbCoreInfo.VersionFormatted, AbLog.Commons.Enumerations.AbLogLevel.Info, logPath, 50);
            }

            AbstractApplication.Log.Info("Logger initialized");
        }

        protected override Window CreateMainWindow()
        {
            var config = new WizardConfiguration
            {
                HeaderImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/EverDoc;component/Wizard/headerimage.png")),
                CaptionButtonAbort = AbstractApplication.Language.GetTranslation("EverDoc.MsgBox_Cancel"),
                CaptionButtonFinish = AbstractApplication.Language.GetTranslation("EverDoc.Close"),
                CaptionButtonNext = AbstractApplication.Language.GetTranslation("EverDoc.Next"),
                CaptionButtonPrevious = AbstractApplication.Language.GetTranslation("EverDoc.Previous"),
                Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/EverDocBackup;component/Resources/Images/icon.ico"))
            };

            config.AddScreen(new ImportExport(AbstractApplication.Log, _everDocLocalAppDataFolder, _everDocLibraryFolder));

            // Closing the wizard window ends the process, because it is the only window this class
            // creates.
            Current.ShutdownMode = ShutdownMode.OnLastWindowClose;
            return new WizardWindow(config);
        }

        protected override ISettings InitializeSettings(AppInformation appInformation)
        {
            string path = ApplicationPathHelper.GetApplicationJsonSettingsPath(appInformation);
            // This default object, bound to the settings path, is returned when the file is
            // missing, when `Load` returns null or when loading throws.
            AppSettings settings = new AppSettings(path);

            try
            {
                if (ZlpIOHelper.FileExists(path))
                {
                    settings = AppSettings.Load(path) ?? settings;
                }
            }
            catch (Exception e)
            {
                // `Log` is null-checked because settings may be set up before the logger exists.
                AbstractApplication.Log?.Error("Loading settings failed!", e);
            }

            return settings;
        }

        protected override bool EvaluateCommandLineParameters()
        {
            bool result = base.EvaluateCommandLineParameters();

            // A rejection from the base class is passed on without checking this app's own
            // arguments.
            if (!result) return result;

            // Element 0 is the executable path, so a length of 3 means exactly two user arguments;
            // for example `EverDocBackup.exe C:\Data C:\Lib` gives `C:\Data` as the app-data
            // folder and `C:\Lib` as the library folder.
            if (Environment.GetCommandLineArgs().Length == 3)
            {
                string[] args = Environment.GetCommandLineArgs();

                _everDocLocalAppDataFolder = args[1];
                AbstractApplication.Log?.Info("EverDoc Local AppData folder: " + _everDocLocalAppDataFolder);

                _everDocLibraryFolder = args[2];
                AbstractApplication.Log?.Info("EverDoc Library folder: " + _everDocLibraryFolder);
            }
            else
            {
                AbstractApplication.Log?.Error("Invalid command line arguments (" + String.Join(" ", Environment.GetCommandLineArgs()) + ")");
                return false;
            }

            // Arguments that are empty or whitespace, such as `""`, pass the count check but are
            // rejected here.
            if (String.IsNullOrWhiteSpace(_everDocLocalAppDataFolder) || String.IsNullOrWhiteSpace(_everDocLibraryFolder))
            {
                AbstractApplication.Log?.Error("Invalid command line argument found ('" + _everDocLocalAppDataFolder + "', '" + _everDocLibraryFolder + "')");
                return false;
            }

            return true;
        }

        protected override void AppInitialization()
        {
            //No Code
        }
        protected override void OnTrackStart(bool autorun)
        {
            // No code
        }

        protected override void OnTrackStop(bool systemShutdown)
        {
            // No code
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Logged before `base.OnExit`, so the entry is written while the logger is still
            // reachable.
            AbstractApplication.Log?.Info("Application has shut down gracefully.");
            base.OnExit(e);
        }

        private static AppInformation EvaluateCompilerFeatureFlags(AppInformation appInformation)
        {
            // These values are fixed for every run, whatever the settings or properties say.
            appInformation.Purpose = Purpose.Freeware;
            appInformation.Features.LiteRegistration = true;
            appInformation.Features.Advertisements = false;
            appInformation.Features.TipScreen = false;
            appInformation.Features.Expires = false;

            return appInformation;
        }
    }
}
