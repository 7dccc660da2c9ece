/*
 * Configures the WPF application on top of AbstractApplication. It fixes feature flags on the app
 * information, loads JSON settings, builds the Autofac container, shows a splash screen on its own
 * STA thread and then shows the main window. If building the container throws an
 * EverDocInitializationFailedException, either directly or as the inner exception, startup
 * continues with InitFailed set. The main window then shows an error box whose callback shuts the
 * app down with code 1. On exit, it disconnects the TWAIN client service and saves the splitter
 * layout and the library map through the container.
 */
using AbCommons.Factories;
using AbCommons.Helper;
using AbCommons.Interfaces;
using AbCommons.Models;
using AbDefault;
using AbLog.Commons.Interfaces;
using Autofac;
using EverDoc.Helpers;
using EverDoc.Model.Exceptions;
using EverDoc.Services;
using EverDoc.View.Controls.InternalMessageBox;
using EverDoc.View.Windows;
using EverDoc.ViewModel.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ZetaLongPaths;
using EverDocCommons.Model;

namespace EverDoc
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : AbstractApplication
	{
		public static new AppSettings Settings => AbstractApplication.Settings as AppSettings;

		public static IContainer DiContainer { get; set; }

		private ManualResetEvent _resetSplashCreated;
		private Thread _splashThread;

		protected override bool IsAccessToControlledFolderEnabled { get; } = true;
		protected override bool IsSplashScreenEnabled { get; } = true;
		public static new ISplashScreen SplashScreen { get; private set; }

		public static Easy.MessageHub.IMessageHub MessageHub { get; internal set; }

		internal static bool InitFailed { get; private set; }

		protected override AppInformation CreateAppInformation()
		{
			return EvaluateCompilerFeatureFlags(AppInformationFactory.Create(EverDoc.Properties.Settings.Default.Properties, null));
		}

		protected override void ShowSplashScreen()
		{
			// The event is created before the thread starts so that ShowSplash can signal it. This
			// method then blocks until SplashScreen is assigned and the window is shown.
			_resetSplashCreated = new ManualResetEvent(false);
			_splashThread = new Thread(ShowSplash);
			// WPF windows need an STA thread, and a background thread does not keep the process
			// alive after the main thread ends.
			_splashThread.SetApartmentState(ApartmentState.STA);
			_splashThread.IsBackground = true;
			_splashThread.Name = "EverDoc SplashScreen";
			_splashThread.Start();
			// wait until spash screen is really built
			_resetSplashCreated.WaitOne();
		}

		private void ShowSplash()
		{
			var splashScreen = new View.Windows.AnimatedSplashScreenWindow();

			SplashScreen = splashScreen;
			splashScreen.Show();

			_resetSplashCreated.Set();

			// Runs a message loop on the splash thread so the splash window keeps processing input
			// and rendering while the main thread continues startup.
			Dispatcher.Run();
		}

		protected override Window CreateMainWindow()
		{
			return new View.Windows.MainWindow();
		}

		/// <summary>
		/// Overwrites whatever the factory produced with fixed values: home purpose, lite
		/// registration on, and advertisements, tip screen and expiry off.
		/// </summary>
		private static AppInformation EvaluateCompilerFeatureFlags(AppInformation appInformation)
		{
			appInformation.Purpose = Purpose.Home;
			appInformation.Features.LiteRegistration = true;
			appInformation.Features.Advertisements = false;
			appInformation.Features.TipScreen = false;
			appInformation.Features.Expires = false;

			return appInformation;
		}

		protected override ISettings InitializeSettings(AppInformation appInformation)
		{
			var jsonConfigPath = ApplicationPathHelper.GetApplicationJsonSettingsPath(appInformation);
			var settings = new AppSettings(jsonConfigPath);
			try
			{
				// Falls back to the default settings bound to jsonConfigPath in three cases: the
				// file is missing, Load returns null, or loading throws (the exception is logged).
				if (ZlpIOHelper.FileExists(jsonConfigPath))
				{
					settings = AppSettings.Load(jsonConfigPath) ?? settings;
				}
			}
			catch (Exception e)
			{
				Log.Error("Loading settings failed!", e);
			}

			return settings;
		}

		protected override void AppInitialization()
		{
			InitializeDIContainer(Log);
		}

		public static void InitializeDIContainer(IAbLog log, bool isUnitTest = false)
		{
			try
			{
				DiContainer = Bootstrapper.BuildDiContainer(log, isUnitTest);
			}
			catch (Exception e)
			{
				// Unwraps at most one level of InnerException. Any other exception is rethrown
				// unchanged.
				if (!(e is EverDocInitializationFailedException exception)) exception = e.InnerException as EverDocInitializationFailedException;
				if (exception is null) throw;

				// The failure is recorded instead of thrown. ShowMainWindow reads InitFailed to
				// report the error and shut down.
				InitFailed = true;
				Log?.Fatal($"Initialization failed! Reason: {exception.Reason}", exception);
			}
		}

		protected override void ShowMainWindow()
		{
			// A null window becomes an initialization exception with reason MainWindowNull.
			var mainWindow = CreateMainWindow() ?? throw new EverDocInitializationFailedException("MainWindow is null", InitializationFailedReason.MainWindowNull);

			Current.MainWindow = mainWindow;
			mainWindow.Closing += MainWindow_Closing;
			mainWindow.Loaded += MainWindow_Loaded;
			mainWindow.ContentRendered += MainWindow_Rendered;

			if (MinimizedMode)
			{
				Current.MainWindow.WindowState = WindowState.Minimized;
			}

			// From here on, closing the main window ends the application.
			Current.ShutdownMode = ShutdownMode.OnMainWindowClose;

			// Relies on SplashScreen having been set by ShowSplash, so ShowSplashScreen must have
			// run first.
			SplashScreen.AddMessage(Language.GetTranslation("EverDoc.SplashScreen.InitGui"));
			mainWindow.Show();
			mainWindow.Activate();
			SplashScreen.LoadComplete();

			Log.Info("MainWindow shown");

			if (InitFailed)
			{
				// Shutdown happens only after the user confirms the box. The main window's
				// ShutdownOngoing flag is set before Shutdown(1).
				EverDocIMessageBox.Show(Language.GetTranslation("EverDoc.InitFailed"), IMessageBoxImage.Error, MessageBoxButton.OK, _ =>
				{
					((MainWindow)mainWindow).ShutdownOngoing = true;
					Shutdown(1);
				});
			}
		}

		protected override void OnExit(object sender, ExitEventArgs e)
		{
			// static field cannot be disposed thus is done now
			DiContainer?.Resolve<TwainClientService>()?.Disconnect();

			// Each call is null-conditional, so nothing is resolved or saved when the container
			// was never built.
			DiContainer?.Resolve<GridSplitterViewModel>()?.Save();
			DiContainer?.Resolve<EverDocEnvironmentService>()?.LibraryMap.Save(true);

			Log?.Info("Application has shut down gracefully.");
			base.OnExit(sender, e);
		}

		protected override void OnInstallMode()
		{
			base.OnInstallMode();

			PrinterHelper.OnInstall(Log);
		}

		/// <summary>
		/// Called when time out to use this product has ended.
		/// </summary>
		protected override void OnTrialExpired()
		{
			// Uses the same sequence as the init-failure path: set ShutdownOngoing on the main
			// window instance, then shut down with exit code 1.
			View.Windows.MainWindow.Instance.ShutdownOngoing = true;
			Current.Shutdown(1);
		}


		protected override IList<string> ListExecutableForControlledFolderAccess()
		{
			// The base list is extended in place with three worker executables, each combined with
			// the application path.
			var executables = base.ListExecutableForControlledFolderAccess();

			// worker applications (must be in runtime folder)
			executables.Add(ZlpPathHelper.Combine(ApplicationPathHelper.GetApplicationPath(), "EverDocBackup.exe"));
			executables.Add(ZlpPathHelper.Combine(ApplicationPathHelper.GetApplicationPath(), "NGS.Templater.Converter.Exe.exe"));
			executables.Add(ZlpPathHelper.Combine(ApplicationPathHelper.GetApplicationPath(), "EverDocDataMigration.exe"));

			return executables;
		}
	}
}
