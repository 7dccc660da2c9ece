/*
 * Keeps the state of the phone features: the pairing QR code made from MobileService.UUID, the
 * store links and their QR codes, and the mobile settings, which are read from AppSettings and
 * saved on each change. A DispatcherTimer started in the constructor ticks every QueryInterval
 * seconds and, while DownloadMobileDocumentsAtStartup is on, runs the download command. The
 * download moves to a thread-pool thread, calls CheckForMobileDocuments with forceCheck set and
 * hands the target from GetTargetDataSource to MobileService, then shows a translated error for
 * access or missing-folder results. The constructor's order matters, because InitMobileSettings
 * clamps the interval before InitTimer reads it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using AbCommons.Commands;
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EverDoc.Helpers;
using EverDoc.Model.Enums;
using EverDoc.Model.Messages;
using EverDoc.Services;
using EverDoc.View.Controls.InternalMessageBox;
using EverDocCommons.Model;
using ZXing;
using ZXing.Common;

namespace EverDoc.ViewModel.ViewModels
{
    /// <summary>
    /// View model behind the phone features: the pairing and store QR codes, the feature
    /// introduction and tutorial, the mobile settings and the periodic download of the phone's
    /// documents into the chosen data source through <see cref="MobileService"/>.
    /// </summary>
    public sealed class MobileViewModel : EverDocBaseViewModel
    {
        #region Members

        private readonly ILanguage _language;
        private readonly AppSettings _appSettings;
        private readonly EverDocViewModel _everDocViewModel;
        private readonly MobileService _mobileService;
        private string _appStoreLink;
        /// <summary>
        /// Null until InitTimer runs; the QueryInterval setter checks for that, since
        /// InitMobileSettings sets the interval before the timer exists.
        /// </summary>
        private DispatcherTimer _timer;
        private bool _showMobileTutorial;
        private bool _showQRCodePopup;
        private bool _showGooglePlayQRCodePopup;
        private bool _showAppStoreQRCodePopup;

        private ImageSource _qrCode;
        private ImageSource _appStoreQRCode;
        private ImageSource _googlePlayQRCode;

        /// <summary>
        /// One-based; NextMobileTutorialPageCommand adds one per call with no check of its own, and
        /// closing the tutorial sets it back to 1.
        /// </summary>
        private int _currentMobileTutorialPage = 1;

        private const string GooglePlayLink = "https://play.google.com/store/apps/details?id=de.obrotia.everdoc";
        private const string AppStoreDeLink = "https://itunes.apple.com/de/app/everdoc/id1157310295?mt=8";
        private const string AppStoreEnLink = "https://itunes.apple.com/us/app/everdoc/id1157310295?mt=8";

        #endregion

        #region Commands

        public ICommand StartMobileTutorialCommand { get; }

        public ICommand NextMobileTutorialPageCommand { get; }

        public ICommand ShowQRCodeCommand { get; }

        public ICommand DownloadMobileDocumentsCommand { get; }

        public ICommand OpenAppStoreCommand { get; }

        public ICommand OpenGooglePlayCommand { get; }

        public ICommand ShowAppStoreQRCodeCommand { get; }

        public ICommand ShowGooglePlayQRCodeCommand { get; }

        public ICommand CloseMobileFeatureIntroductionCommand { get; }

        #endregion

        #region Properties

        public bool ShowMobileFeatureIntroduction
        {
            // Read straight from AppSettings; the setter saves on every assignment, even of an
            // unchanged value, so a closed introduction stays closed in later runs.
            get => _appSettings.ShowMobileFeatureIntroduction;
            set
            {
                _appSettings.ShowMobileFeatureIntroduction = value;
                _appSettings.Save();
                InvokePropertyChanged(nameof(ShowMobileFeatureIntroduction));
            }
        }

        public bool ShowMobileTutorial
        {
            get => _showMobileTutorial;
            set
            {
                // The ShowDialog message goes out on each assignment, whether or not the value
                // changed, so the tutorial dialog is opened or closed to match.
                SetProperty(ref _showMobileTutorial, value);
                _messageHub.Publish(new ShowDialog(Dialog.MobileTutorial, value));
            }
        }

        public int CurrentMobileTutorialPage
        {
            get => _currentMobileTutorialPage;
            set => SetProperty(ref _currentMobileTutorialPage, value);
        }

        public bool ShowQRCodePopup
        {
            get => _showQRCodePopup;
            set => SetProperty(ref _showQRCodePopup, value);
        }

        public bool ShowGooglePlayQRCodePopup
        {
            get => _showGooglePlayQRCodePopup;
            set => SetProperty(ref _showGooglePlayQRCodePopup, value);
        }

        public bool ShowAppStoreQRCodePopup
        {
            get => _showAppStoreQRCodePopup;
            set => SetProperty(ref _showAppStoreQRCodePopup, value);
        }

        public ImageSource QRCode
        {
            get => _qrCode;
            set => SetProperty(ref _qrCode, value);
        }

        public ImageSource AppStoreQRCode
        {
            get => _appStoreQRCode;
            set => SetProperty(ref _appStoreQRCode, value);
        }

        public ImageSource GooglePlayQRCode
        {
            get => _googlePlayQRCode;
            set => SetProperty(ref _googlePlayQRCode, value);
        }

        public bool IsGerman => _language.IsGermanSelected;

        /// <summary>
        /// Guid of the data source the phone's documents go to; a stale or empty value falls back
        /// to the library.
        /// </summary>
        public string MobileTargetDataSource
        {
            get => _appSettings.MobileTargetDataSource;
            set
            {
                // Saves and notifies only on a real change, so assigning the same guid again
                // during start-up writes nothing.
                if (_appSettings.MobileTargetDataSource != value)
                {
                    _appSettings.MobileTargetDataSource = value;
                    _appSettings.Save();
                    InvokePropertyChanged(nameof(MobileTargetDataSource));
                }
            }
        }

        public bool DownloadMobileDocumentsAtStartup
        {
            get => _appSettings.DownloadMobileDocumentsAtStartup;
            set
            {
                if (_appSettings.DownloadMobileDocumentsAtStartup != value)
                {
                    _appSettings.DownloadMobileDocumentsAtStartup = value;
                    _appSettings.Save();
                    InvokePropertyChanged(nameof(DownloadMobileDocumentsAtStartup));
                }
            }
        }

        /// <summary>
        /// Seconds between two polls of the phone service, at least 30.
        /// </summary>
        public int QueryInterval
        {
            get => _appSettings.QueryInterval;
            set
            {
                // Example: changing 30 to 60 saves 60 and, once the timer exists, moves its ticks
                // to one minute apart; no lower bound is applied here, because the 30-second floor
                // comes from the callers in InitMobileSettings.
                if (_appSettings.QueryInterval != value)
                {
                    _appSettings.QueryInterval = value;
                    _appSettings.Save();
                    if (_timer != null)
                    {
                        _timer.Interval = TimeSpan.FromSeconds(value);
                    }
                    InvokePropertyChanged(nameof(QueryInterval));
                }
            }
        }

        #endregion

        public MobileViewModel(IAbLog log, IMessageHub messageHub, ILanguage language, AppSettings appSettings, EverDocViewModel everDocViewModel, MobileService mobileService)
            : base(log, messageHub)
        {
            _language = language;
            _appSettings = appSettings;
            _everDocViewModel = everDocViewModel;
            _mobileService = mobileService;

            NextMobileTutorialPageCommand = new RelayCommand(_ => CurrentMobileTutorialPage++);
            StartMobileTutorialCommand = new RelayCommand(StartMobileTutorial);
            ShowQRCodeCommand = new RelayCommand(_ => ShowQRCodePopup = !ShowQRCodePopup);
            DownloadMobileDocumentsCommand = new RelayCommand(DownloadMobileDocuments);
            // Reads _appStoreLink when run, so it opens the link for the language current at that
            // moment.
            OpenAppStoreCommand = new RelayCommand(_ => Process.Start(_appStoreLink));
            OpenGooglePlayCommand = new RelayCommand(_ => Process.Start(GooglePlayLink));
            ShowAppStoreQRCodeCommand = new RelayCommand(_ => ShowAppStoreQRCodePopup = !ShowAppStoreQRCodePopup);
            ShowGooglePlayQRCodeCommand = new RelayCommand(_ => ShowGooglePlayQRCodePopup = !ShowGooglePlayQRCodePopup);
            CloseMobileFeatureIntroductionCommand = new RelayCommand(_ => CloseMobileFeatureIntroduction());

            InitMobileSettings();

            // The store link is chosen before the QR codes are drawn, since the App Store code is
            // made from it; the store codes are 150 pixels square, while the pairing code keeps
            // the default of 300.
            _appStoreLink = IsGerman ? AppStoreDeLink : AppStoreEnLink;
            QRCode = GetQRCode(_mobileService.UUID);
            AppStoreQRCode = GetQRCode(_appStoreLink, 150, 150);
            GooglePlayQRCode = GetQRCode(GooglePlayLink, 150, 150);

            // The App Store link follows the language; the pairing and Google Play codes do not.
            _language.LanguageChanged += _ =>
            {
                // IsGerman is computed from the language service on each read, so only the change
                // notice is needed before the link and its QR code are rebuilt.
                InvokePropertyChanged(nameof(IsGerman));
                _appStoreLink = IsGerman ? AppStoreDeLink : AppStoreEnLink;
                AppStoreQRCode = GetQRCode(_appStoreLink, 150, 150);
            };

            // Runs last, so the timer starts with the interval already clamped by
            // InitMobileSettings.
            InitTimer();
        }

        /// <summary>
        /// A stored target that no longer exists falls back to the library; the interval is at
        /// least 30 seconds, also when the service asks for another one.
        /// </summary>
        private void InitMobileSettings()
        {
            // An empty guid, or one that matches no loaded data source, is replaced by the
            // library's guid, and the setter saves that choice.
            if (string.IsNullOrWhiteSpace(MobileTargetDataSource) || _everDocViewModel.DataSourceViewModels.All(x => x.Guid != MobileTargetDataSource))
            {
                MobileTargetDataSource = _everDocViewModel.EverDocLibrary?.Guid;
            }

            // Example: a stored 10 becomes 30 and is saved; a stored 120 is kept unchanged.
            QueryInterval = Math.Max(30, QueryInterval);

            // Intervals announced by the service are clamped the same way before they reach the
            // setter, which also retimes the running timer.
            MobileService.IntervalChanged += newInterval => QueryInterval = Math.Max(30, newInterval);
        }

        /// <summary>
        /// Polls the phone service every <see cref="QueryInterval"/> seconds while downloading is
        /// switched on; the first poll comes one interval after start.
        /// </summary>
        private void InitTimer()
        {
            // A DispatcherTimer ticks on the UI thread, so the tick only starts the command; the
            // download itself runs on the thread pool in DownloadMobileDocuments.
            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(QueryInterval) };
            _timer.Tick += (a, b) =>
            {
                // The timer keeps running while downloading is switched off; each tick checks the
                // setting, so switching it back on takes effect at the next tick without
                // restarting anything.
                if (DownloadMobileDocumentsAtStartup) DownloadMobileDocumentsCommand.Execute(null);
            };
            _timer.Start();
        }

        private void CloseMobileFeatureIntroduction()
        {
            // Saves the flag through the property, then publishes the message that closes the
            // introduction dialog.
            ShowMobileFeatureIntroduction = false;
            _messageHub.Publish(new ShowDialog(Dialog.MobileFeatureIntroduction, false));
        }

        /// <summary>
        /// Toggles the tutorial; closing it resets it to page 1 and hides the store QR popups. The
        /// feature introduction is closed for good.
        /// </summary>
        private void StartMobileTutorial(object obj)
        {
            // Reading ShowMobileTutorial after the toggle gives the new state, so the reset below
            // happens only when the tutorial is being closed.
            ShowMobileTutorial = !ShowMobileTutorial;

            if (!ShowMobileTutorial)
            {
                CurrentMobileTutorialPage = 1;
                ShowAppStoreQRCodePopup = false;
                ShowGooglePlayQRCodePopup = false;
            }

            // Both opening and closing the tutorial dismiss the introduction; the check avoids a
            // needless settings save when the introduction is already off.
            if (ShowMobileFeatureIntroduction)
            {
                ShowMobileFeatureIntroduction = false;
            }
        }

        /// <summary>
        /// Downloads on a worker thread (whatever the startup flag says) and reports access and
        /// missing-folder errors afterwards.
        /// </summary>
        private void DownloadMobileDocuments(object obj)
        {
            // A fresh id for each run lets two overlapping downloads each remove only their own
            // progress text.
            var progressId = Guid.NewGuid().ToString();
            _messageHub.Publish(new UpdateProgressText(progressId, _language.GetTranslation("EverDoc.Settings.Mobile.Downloading"), ProgressBarPriority.Mobile));
            ThreadPool.QueueUserWorkItem(delegate
            {
                // Stays Unknown when the download throws, and Unknown maps to no error key, so an
                // exception is only logged and no message box is shown.
                var result = MobileService.MobileDownloadResult.Unknown;
                try
                {
                    result = CheckForMobileDocuments(true);
                }
                catch (Exception ex)
                {
                    _log?.Error("Error while downloading mobile documents", ex);
                }
                finally
                {
                    _messageHub.Publish(new RemoveProgressText(progressId));
                }

                // Success and every other result show nothing; only these two results have a
                // translated message, which is formatted with the target folder.
                string errorKey = result switch
                {
                    MobileService.MobileDownloadResult.UnauthorizedAccess => "EverDoc.Settings.Mobile.Error1",
                    MobileService.MobileDownloadResult.DirectoryNotFound => "EverDoc.Settings.Mobile.Error2",
                    _ => null
                };
                if (errorKey != null)
                {
                    // The message box is shown on the UI thread; the target is looked up again
                    // there, so the folder named reflects the settings at that moment.
                    Application.Current?.Dispatcher.BeginInvoke(new ThreadStart(() =>
                        EverDocIMessageBox.Show(string.Format(_language.GetTranslation(errorKey), GetTargetDataSource().Folder))));
                }
            });
        }

        public MobileService.MobileDownloadResult CheckForMobileDocuments(bool forceCheck = false)
        {
            // Without forceCheck and with downloading switched off, the service is not contacted
            // and Success is returned; the download command always passes true.
            if (!DownloadMobileDocumentsAtStartup && !forceCheck) return MobileService.MobileDownloadResult.Success;

            return _mobileService.DownloadAvailableMobileDocuments(GetTargetDataSource());
        }

        /// <summary>
        /// The chosen data source, or the library when it is gone, disabled or has no folder.
        /// </summary>
        private DataSourceViewModel GetTargetDataSource()
        {
            // Matches by guid; a missing match, an empty folder, or a Disabled or FolderNotFound
            // state all fall back to the library, while a source that is only Scanning is still
            // used.
            var targetDataSource = _everDocViewModel.DataSourceViewModels.FirstOrDefault(x => x.Guid == MobileTargetDataSource);
            if (targetDataSource == null || string.IsNullOrWhiteSpace(targetDataSource.Folder) || targetDataSource.State == DataSourceState.Disabled || targetDataSource.State == DataSourceState.FolderNotFound)
            {
                _log?.Info("Could not find downloadTargetDataSource, using EverDocLibrary now.");
                targetDataSource = _everDocViewModel.EverDocLibrary;
            }

            return targetDataSource;
        }

        /// <summary>
        /// Renders the given text as a QR code, 300x300 by default, with a one-module margin.
        /// </summary>
        private static ImageSource GetQRCode(string text, int width = 300, int height = 300)
        {
            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new EncodingOptions
                {
                    Height = height,
                    Width = width,
                    Margin = 1
                }
            };

            // Write renders the text at the given size and margin; the intermediate bitmap is
            // disposed once it has been converted to an ImageSource for WPF binding.
            using (var bitmap = writer.Write(text))
            {
                return ViewerHelper.BitmapToBitmapSource(bitmap);
            }
        }
    }
}
