// Stand-in for AbDefault.AbstractApplication of the maker's AbDefault library: the base of a WPF
// application that drives its start-up through hooks, from OnStartup in this order: single instance,
// app information, logger, command line, settings, language, install mode (then the application
// ends), usage tracking, splash screen, AppInitialization, main window, and the trial end when the
// application's own features say its use expires. It holds no licence or trial logic of its own.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using AbCommons;
using AbCommons.Helper;
using AbCommons.Interfaces;
using AbCommons.Models;
using AbLanguage.Interface;
using AbLog.Commons.Enumerations;
using AbLog.Commons.Interfaces;

namespace AbDefault
{
    public abstract class AbstractApplication : Application
    {
        private bool _installMode;
        private bool _autorun;
        private bool _systemShutdown;

        protected AbstractApplication()
        {
            Exit += OnExit;
            SessionEnding += (sender, e) => _systemShutdown = true;
        }

        public static IAbLog Log { get; set; }

        public static ILanguage Language { get; private set; }

        public static ISettings Settings { get; private set; }

        public static AppInformation AppInformation { get; private set; }

        /// <summary>Start with the main window minimised ("-minimized" or "-autorun").</summary>
        public static bool MinimizedMode { get; private set; }

        /// <summary>A splash screen that a derived application shows; the base shows none.</summary>
        public static SplashScreen SplashScreen { get; protected set; }

        /// <summary>Whether install mode lets the executables through Windows' controlled folder access.</summary>
        protected virtual bool IsAccessToControlledFolderEnabled => false;

        protected virtual bool IsSplashScreenEnabled => false;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if (!InitializeSingleInstance())
            {
                Shutdown();
                return;
            }
            AppInformation = CreateAppInformation();
            InitializeLogger(AppInformation);
            if (!EvaluateCommandLineParameters())
            {
                Shutdown(1);
                return;
            }
            Settings = InitializeSettings(AppInformation);
            Language = new AbLanguage.Language();
            if (_installMode)
            {
                OnInstallMode();
                Shutdown();
                return;
            }
            OnTrackStart(_autorun);
            if (IsSplashScreenEnabled)
            {
                ShowSplashScreen();
            }
            AppInitialization();
            ShowMainWindow();
            if (AppInformation.Features.Expires)
            {
                OnTrialExpired();
            }
        }

        /// <summary>False ends the application at once. The base lets every start run.</summary>
        protected virtual bool InitializeSingleInstance()
        {
            return true;
        }

        protected abstract AppInformation CreateAppInformation();

        /// <summary>Sets Log: a file log "&lt;product&gt;.log" in the application's local data folder.</summary>
        protected virtual void InitializeLogger(AppInformation appInformation)
        {
            var logFilePath = Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(appInformation), appInformation.ProductName + ".log");
            Log = new AbLog.Log(appInformation, AbCoreInfo.VersionFormatted, appInformation.DebugMode ? AbLogLevel.Debug : AbLogLevel.Info, logFilePath);
        }

        /// <summary>
        /// Reads "-install" (install mode), "-minimized" and "-autorun" (started with Windows, minimised).
        /// False ends the application with exit code 1.
        /// </summary>
        protected virtual bool EvaluateCommandLineParameters()
        {
            foreach (var argument in Environment.GetCommandLineArgs())
            {
                switch (argument.ToLowerInvariant())
                {
                    case "-install":
                        _installMode = true;
                        break;
                    case "-minimized":
                        MinimizedMode = true;
                        break;
                    case "-autorun":
                        _autorun = true;
                        MinimizedMode = true;
                        break;
                }
            }
            return true;
        }

        /// <summary>The result is kept in Settings.</summary>
        protected abstract ISettings InitializeSettings(AppInformation appInformation);

        protected virtual void ShowSplashScreen()
        {
        }

        protected abstract void AppInitialization();

        protected abstract Window CreateMainWindow();

        /// <summary>Creates the main window with CreateMainWindow and shows it.</summary>
        protected virtual void ShowMainWindow()
        {
            var mainWindow = CreateMainWindow();
            MainWindow = mainWindow;
            mainWindow.Closing += MainWindow_Closing;
            mainWindow.Loaded += MainWindow_Loaded;
            mainWindow.ContentRendered += MainWindow_Rendered;
            if (MinimizedMode)
            {
                mainWindow.WindowState = WindowState.Minimized;
            }
            mainWindow.Show();
        }

        protected void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Log?.Debug("Main window loaded.");
        }

        protected void MainWindow_Rendered(object sender, EventArgs e)
        {
            Log?.Info($"Main window shown {DateTime.Now - Process.GetCurrentProcess().StartTime:mm\\:ss\\.fff} after the start.");
        }

        protected void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            Log?.Info("Main window closing.");
        }

        /// <summary>Called when the use of this product has ended. The base ends the application.</summary>
        protected virtual void OnTrialExpired()
        {
            Shutdown(1);
        }

        /// <summary>
        /// Install mode ("-install"): lets the executables of ListExecutableForControlledFolderAccess
        /// through Windows' controlled folder access when IsAccessToControlledFolderEnabled.
        /// </summary>
        protected virtual void OnInstallMode()
        {
            Log?.Info("Install mode.");
            if (!IsAccessToControlledFolderEnabled)
            {
                return;
            }
            foreach (var executable in ListExecutableForControlledFolderAccess())
            {
                AllowControlledFolderAccess(executable);
            }
        }

        /// <summary>The executables that write to protected folders; the base lists the running program.</summary>
        protected virtual IList<string> ListExecutableForControlledFolderAccess()
        {
            return new List<string> { Assembly.GetEntryAssembly().Location };
        }

        private static void AllowControlledFolderAccess(string executable)
        {
            var startInfo = new ProcessStartInfo("powershell.exe",
                $"-NoProfile -NonInteractive -Command \"Add-MpPreference -ControlledFolderAccessAllowedApplications '{executable.Replace("'", "''")}'\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            try
            {
                using (var process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    Log?.Info($"Controlled folder access for '{executable}': exit code {process.ExitCode}.");
                }
            }
            catch (Win32Exception e)
            {
                Log?.Error($"Controlled folder access for '{executable}' could not be set.", e);
            }
        }

        /// <summary>Usage tracking hook: the application starts. The maker's tracking is not rebuilt.</summary>
        protected virtual void OnTrackStart(bool autorun)
        {
        }

        /// <summary>Usage tracking hook: the application ends, or Windows ends the session.</summary>
        protected virtual void OnTrackStop(bool systemShutdown)
        {
        }

        /// <summary>Handles Application.Exit: ends tracking and shuts the log down.</summary>
        protected virtual void OnExit(object sender, ExitEventArgs e)
        {
            OnTrackStop(_systemShutdown);
            Log?.Info($"Exit code {e.ApplicationExitCode}.");
            Log?.Shutdown();
        }
    }
}
