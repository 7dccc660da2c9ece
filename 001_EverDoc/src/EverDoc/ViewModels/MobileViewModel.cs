/*
 * Backs the mobile feature screens: it loads persisted mobile options into bound properties,
 * writes each changed option back to the settings store, builds QR code images and downloads
 * available mobile documents through MobileHelper. The constructor wires the commands, reads the
 * settings and then queues QR generation on the dispatcher, while InitTimer has to be called
 * separately to start periodic downloads. Downloads run on a thread-pool thread through
 * CheckForMobileDocuments, which resolves the target data source and falls back to the library
 * data source. The results are reported back on the UI thread. Language changes rebuild the App
 * Store link and its QR code, and interval changes from MobileHelper retime the shared timer.
 */
using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AbGui;
using AbSettings;
using AbSettingsKeeper;
using Everdoc.Controls.InternalMessageBox;
using Everdoc.Models;
using Everdoc.Utils;
using Everdoc.ViewModels.Commands;
using ZXing;
using ZXing.Common;
using MessageBox = System.Windows.MessageBox;

namespace Everdoc.ViewModels
{
    public class MobileViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        /// Shared application view model, which supplies the data source list, the library data
        /// source and the progress-text area used during downloads.
        /// </summary>
        private readonly EverDocBaseViewModel _everDocBaseViewModel;
        /// <summary>
        /// Store link for the current UI language. It is set at the end of the constructor and
        /// again on every language change, and both OpenAppStore and the App Store QR code read it.
        /// </summary>
        private string _appStoreLink;
        /// <summary>
        /// Created by InitTimer. The IntervalChanged handler subscribed in InitMobileSettings also
        /// writes its Interval.
        /// </summary>
        private DispatcherTimer _timer;
        private bool _showMobileFeatureIntroduction;
        private bool _showMobileTutorial;
        private bool _showQRCodePopup;
        private bool _showGooglePlayQRCodePopup;
        private bool _showAppStoreQRCodePopup;

        private ImageSource _qrCode;
        private ImageSource _appStoreQRCode;
        private ImageSource _googlePlayQRCode;

        private string _mobileTargetDataSource;
        private int _queryInterval;
        /// <summary>
        /// Tutorial pages count from 1, and closing the tutorial resets the page to this value.
        /// </summary>
        private int _currentMobileTutorialPage = 1;
        /// <summary>
        /// Starts true, so when InitMobileSettings assigns the loaded value, the setter writes back
        /// only if the stored value turns the option off.
        /// </summary>
        private bool _downloadMobileDocumentsAtStartup = true;

        /// <summary>
        /// Store links; the App Store link has two language variants, and IsGerman chooses between
        /// them.
        /// </summary>
        private const string GooglePlayLink = "https://play.google.com/store/apps/details?id=de.obrotia.everdoc";
        private const string AppStoreDeLink = "https://itunes.apple.com/de/app/everdoc/id1157310295?mt=8";
        private const string AppStoreEnLink = "https://itunes.apple.com/us/app/everdoc/id1157310295?mt=8";

        #endregion

        #region Commands

        public ICommand StartMobileTutorialCommand { get; set; }

        public ICommand NextMobileTutorialPageCommand { get; set; }

        public ICommand ShowQRCodeCommand { get; set; }

        public ICommand DownloadMobileDocumentsCommand { get; set; }

        public ICommand OpenAppStoreCommand { get; set; }

        public ICommand OpenGooglePlayCommand { get; set; }

        public ICommand ShowAppStoreQRCodeCommand { get; set; }

        public ICommand ShowGooglePlayQRCodeCommand { get; set; }

        public ICommand CloseMobileFeatureIntroductionCommand { get; set; }

        #endregion

        #region Properties

        public bool ShowMobileFeatureIntroduction
        {
            get { return _showMobileFeatureIntroduction; }
            set
            {
                _showMobileFeatureIntroduction = value;
                InvokePropertyChanged("ShowMobileFeatureIntroduction");
            }
        }

        public bool ShowMobileTutorial
        {
            get { return _showMobileTutorial; }
            set
            {
                _showMobileTutorial = value;
                InvokePropertyChanged("ShowMobileTutorial");
            }
        }

        public int CurrentMobileTutorialPage
        {
            get { return _currentMobileTutorialPage; }
            set
            {
                _currentMobileTutorialPage = value;
                InvokePropertyChanged("CurrentMobileTutorialPage");
            }
        }

        public bool ShowQRCodePopup
        {
            get { return _showQRCodePopup; }
            set
            {
                _showQRCodePopup = value;
                InvokePropertyChanged("ShowQRCodePopup");
            }
        }

        public bool ShowGooglePlayQRCodePopup
        {
            get { return _showGooglePlayQRCodePopup; }
            set
            {
                _showGooglePlayQRCodePopup = value;
                InvokePropertyChanged("ShowGooglePlayQRCodePopup");
            }
        }

        public bool ShowAppStoreQRCodePopup
        {
            get { return _showAppStoreQRCodePopup; }
            set
            {
                _showAppStoreQRCodePopup = value;
                InvokePropertyChanged("ShowAppStoreQRCodePopup");
            }
        }

        public ImageSource QRCode
        {
            get { return _qrCode; }
            set
            {
                _qrCode = value;
                InvokePropertyChanged("QRCode");
            }
        }

        public ImageSource AppStoreQRCode
        {
            get { return _appStoreQRCode; }
            set
            {
                _appStoreQRCode = value;
                InvokePropertyChanged("AppStoreQRCode");
            }
        }

        public ImageSource GooglePlayQRCode
        {
            get { return _googlePlayQRCode; }
            set
            {
                _googlePlayQRCode = value;
                InvokePropertyChanged("GooglePlayQRCode");
            }
        }

        public bool IsGerman
        {
            // Read from the language object on every get. The constructor raises PropertyChanged
            // for this property whenever that object reports a change.
            get { return C.L.IsGerman(); }
        }

        public string MobileTargetDataSource
        {
            get { return _mobileTargetDataSource; }
            set
            {
                // Persists and notifies only on an actual change, so assigning the same GUID again
                // does nothing.
                if (_mobileTargetDataSource != value)
                {
                    _mobileTargetDataSource = value;
                    AbSettings.G.Sk.SetEntry("MobileTargetDataSource", _mobileTargetDataSource);
                    InvokePropertyChanged("MobileTargetDataSource");
                }
            }
        }

        public bool DownloadMobileDocumentsAtStartup
        {
            get { return _downloadMobileDocumentsAtStartup; }
            set
            {
                if (_downloadMobileDocumentsAtStartup != value)
                {
                    _downloadMobileDocumentsAtStartup = value;
                    AbSettings.G.Sk.SetEntry("DownloadMobileDocumentsAtStartup", _downloadMobileDocumentsAtStartup);
                    InvokePropertyChanged("DownloadMobileDocumentsAtStartup");
                }
            }
        }

        public int QueryInterval
        {
            get { return _queryInterval; }
            set
            {
                // The value is a number of seconds, because InitTimer and the IntervalChanged
                // handler build the timer period with TimeSpan(0, 0, QueryInterval).
                if (_queryInterval != value)
                {
                    _queryInterval = value;
                    AbSettings.G.Sk.SetEntry("QueryInterval", _queryInterval);
                    InvokePropertyChanged("QueryInterval");
                }
            }
        }

        #endregion

        public MobileViewModel(EverDocBaseViewModel everDocBaseViewModel)
        {
            _everDocBaseViewModel = everDocBaseViewModel;

            // Both init steps read _everDocBaseViewModel, so that field has to be assigned first.
            InitCommands();
            InitMobileSettings();

            // Queued rather than run inline. When the constructor runs on the UI thread, this
            // callback runs only after _appStoreLink has been set below, so the App Store code
            // encodes the correct language link. The device code uses the default 300×300 size and
            // the store codes use 150×150.
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                //generate qr codes
                QRCode = GetQRCode(MobileHelper.UUID);
                AppStoreQRCode = GetQRCode(_appStoreLink, 150, 150);
                GooglePlayQRCode = GetQRCode(GooglePlayLink, 150, 150);
            }));

            // On a language change this handler re-announces IsGerman, switches the store link to
            // the matching variant and regenerates only the App Store code, because the other two
            // encoded texts do not depend on the language.
            C.L.PropertyChanged += (sender, args) =>
            {
                InvokePropertyChanged("IsGerman");

                _appStoreLink = IsGerman ? AppStoreDeLink : AppStoreEnLink;
                AppStoreQRCode = GetQRCode(_appStoreLink, 150, 150);
            };

            _appStoreLink = IsGerman ? AppStoreDeLink : AppStoreEnLink;
        }

        private void InitCommands()
        {
            NextMobileTutorialPageCommand = new RelayCommand(NextMobileTutorialPage);
            StartMobileTutorialCommand = new RelayCommand(StartMobileTutorial);
            ShowQRCodeCommand = new RelayCommand(ShowQRCode);
            DownloadMobileDocumentsCommand = new RelayCommand(DownloadMobileDocuments);
            OpenAppStoreCommand = new RelayCommand(OpenAppStore);
            OpenGooglePlayCommand = new RelayCommand(OpenGooglePlay);
            ShowAppStoreQRCodeCommand = new RelayCommand(ShowAppStoreQRCode);
            ShowGooglePlayQRCodeCommand = new RelayCommand(ShowGooglePlayQRCode);
            CloseMobileFeatureIntroductionCommand = new RelayCommand(CloseMobileFeatureIntroduction);
        }

        private void InitMobileSettings()
        {
            //get values from settings
            //mobile feature introduction
            var setting = AbSettings.G.Sk.GetEntry("ShowMobileFeatureIntroduction");
            // A missing entry or a null value means true. Otherwise the value has to parse as an
            // integer, and only 1 means true; non-numeric text makes int.Parse throw.
            ShowMobileFeatureIntroduction = setting == null || setting.Value == null || int.Parse(setting.Value) == 1;

            //download mobile docs on startup
            setting = AbSettings.G.Sk.GetEntry("DownloadMobileDocumentsAtStartup");
            DownloadMobileDocumentsAtStartup = setting == null || setting.Value == null || int.Parse(setting.Value) == 1;

            //mobile target datasource
            setting = AbSettings.G.Sk.GetEntry("MobileTargetDataSource");
            // Nothing is stored, so the target becomes the library data source's GUID, and the
            // setter persists it.
            if (setting == null || setting.Value == null || string.IsNullOrWhiteSpace(setting.Value))
            {
                //if no value was found, set the value to everdoc library
                MobileTargetDataSource = _everDocBaseViewModel.EverdocLibrary.Guid;
            }
            else
            {
                //check that one datasource with that value still exists (could be removed in the meantime)
                var newTargetDataSourceViewModel = _everDocBaseViewModel.DataSourceViewModels.FirstOrDefault(x => x.Guid == setting.Value);

                // A saved GUID with no matching data source, or a match whose GUID is blank, falls
                // back to the library, and the stale entry is deleted.
                if (newTargetDataSourceViewModel == null || string.IsNullOrWhiteSpace(newTargetDataSourceViewModel.Guid))
                {
                    //if there are no valid data sources, use the library folder
                    MobileTargetDataSource = _everDocBaseViewModel.EverdocLibrary.Guid;
                    AbSettings.G.Sk.RemoveEntry("MobileTargetDataSource");
                }
                else
                {
                    //else you can use the saved data source
                    MobileTargetDataSource = newTargetDataSourceViewModel.Guid;
                }
            }

            //query interval
            setting = AbSettings.G.Sk.GetEntry("QueryInterval");
            if (setting == null || setting.Value == null || string.IsNullOrWhiteSpace(setting.Value))
            {
                // Default of 30 seconds when no interval is stored.
                QueryInterval = 30;
            }
            else
            {
                var interval = int.Parse(setting.Value);
                // int.Parse throws on non-numeric text. A stored value below
                // MobileHelper.MinimumInterval is replaced by that minimum before it is assigned
                // and persisted.
                QueryInterval = interval >= MobileHelper.MinimumInterval ? interval : MobileHelper.MinimumInterval;
            }

            // The handler updates both the bound property, which persists the new value, and the
            // period of the running timer.
            MobileHelper.IntervalChanged += newInterval =>
            {
                QueryInterval = newInterval;
                _timer.Interval = new TimeSpan(0, 0, QueryInterval);
            };
        }

        public void InitTimer()
        {
            // Each call creates and starts a new timer. The tick uses
            // DownloadMobileDocumentsAtStartup as its on/off switch, so turning that option off
            // stops periodic downloads while the timer keeps ticking.
            _timer = new DispatcherTimer();
            _timer.Tick += (a, b) =>
            {
                //download new mobile documents if this option is enabled
                if (DownloadMobileDocumentsAtStartup) DownloadMobileDocumentsCommand.Execute(null);
                
            };
            // The period is in seconds; for example, a QueryInterval of 30 gives a tick every 30
            // seconds.
            _timer.Interval = new TimeSpan(0, 0, QueryInterval);
            _timer.Start();
        }

        private void CloseMobileFeatureIntroduction(object obj)
        {
            // Hides the introduction now and persists the choice in the same key that
            // InitMobileSettings reads.
            ShowMobileFeatureIntroduction = false;

            //save value in settings
            AbSettings.G.Sk.SetEntry("ShowMobileFeatureIntroduction", false);
        }

        private void OpenAppStore(object obj)
        {
            // Helper.CreateProcess receives the store link for the current language.
            Helper.CreateProcess(_appStoreLink);
        }

        private void OpenGooglePlay(object obj)
        {
            Helper.CreateProcess(GooglePlayLink);
        }

        private void StartMobileTutorial(object obj)
        {
            // The same command both opens and closes the tutorial.
            ShowMobileTutorial = !ShowMobileTutorial;

            //reset values if the tutorial is closed
            if (!ShowMobileTutorial)
            {
                // Closing the tutorial resets it to page 1 and hides both store QR popups, so a
                // reopened tutorial starts from the beginning.
                CurrentMobileTutorialPage = 1;
                ShowAppStoreQRCodePopup = false;
                ShowGooglePlayQRCodePopup = false;
            }

            //also close the feature introduction if it wasnt closed already
            if (ShowMobileFeatureIntroduction)
            {
                // Opening or closing the tutorial dismisses the introduction permanently, the same
                // way CloseMobileFeatureIntroduction does.
                ShowMobileFeatureIntroduction = false;

                //save value in settings
                AbSettings.G.Sk.SetEntry("ShowMobileFeatureIntroduction", false);
            }
        }

        private void NextMobileTutorialPage(object obj)
        {
            CurrentMobileTutorialPage++;
        }

        private void ShowQRCode(object obj)
        {
            // Toggles the popup that shows the code built from MobileHelper.UUID.
            ShowQRCodePopup = !ShowQRCodePopup;
        }

        private void ShowAppStoreQRCode(object obj)
        {
            ShowAppStoreQRCodePopup = !ShowAppStoreQRCodePopup;
        }

        private void ShowGooglePlayQRCode(object obj)
        {
            ShowGooglePlayQRCodePopup = !ShowGooglePlayQRCodePopup;
        }

        private void DownloadMobileDocuments(object obj)
        {
            var watch = new Stopwatch();
            // The returned id is needed to remove this progress entry once the download has
            // finished.
            var progressId = _everDocBaseViewModel.AddProgressText(AbSettings.G.Language.GetEntry("EverDocSettingsMobileDownloading"), EverDocBaseViewModel.Priority.Mobile);
            // The download runs off the UI thread. It passes forceCheck true, so it downloads even
            // when the startup option is off.
            ThreadPool.QueueUserWorkItem(delegate
            {
                //download the documents
                var result = CheckForMobileDocuments(true);

                //cleanup on the UI thread
                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(delegate
                {
                    watch.Stop();
                    // Runs back on the UI thread and removes the progress entry, whatever the
                    // result.
                    _everDocBaseViewModel.RemoveProgressText(progressId);

                    switch (result)
                    {
                        // These results show no message to the user.
                        case MobileHelper.MobileDownloadResult.Unknown:
                        case MobileHelper.MobileDownloadResult.Success:
                        case MobileHelper.MobileDownloadResult.GeneralError:
                            break;
                        case MobileHelper.MobileDownloadResult.UnauthorizedAccess:
                            //The user didnt grant us access permission -> inform the user

                            //first of all, check that we can use the saved data source
                            var targetDataSource = _everDocBaseViewModel.DataSourceViewModels.FirstOrDefault(x => x.Guid == MobileTargetDataSource);
                            // Repeats the target resolution from CheckForMobileDocuments, so that
                            // the message names the folder the download actually used.
                            if (targetDataSource == null || string.IsNullOrWhiteSpace(targetDataSource.Folder) || targetDataSource.State == DataSourceState.Disabled || targetDataSource.State == DataSourceState.NonExistingFolder || targetDataSource.State == DataSourceState.FolderNotFound)
                            {
                                AbSettings.G.log("Could not find downloadTargetDataSource, using EverDocLibrary now.");
                                targetDataSource = _everDocBaseViewModel.EverdocLibrary;
                            }

                            // The folder path fills the placeholder in the localized access-error
                            // text.
                            EverDocIMessageBox.Show(string.Format(C.L.EverDocSettingsMobileError1, targetDataSource.Folder));

                            break;
                        case MobileHelper.MobileDownloadResult.DirectoryNotFound:
                            //Directory was not found -> inform the user

                            //first of all, check that we can use the saved data source
                            targetDataSource = _everDocBaseViewModel.DataSourceViewModels.FirstOrDefault(x => x.Guid == MobileTargetDataSource);
                            if (targetDataSource == null || string.IsNullOrWhiteSpace(targetDataSource.Folder) || targetDataSource.State == DataSourceState.Disabled || targetDataSource.State == DataSourceState.NonExistingFolder || targetDataSource.State == DataSourceState.FolderNotFound)
                            {
                                AbSettings.G.log("Could not find downloadTargetDataSource, using EverDocLibrary now.");
                                targetDataSource = _everDocBaseViewModel.EverdocLibrary;
                            }

                            // Same as the access case, but uses the directory-not-found text.
                            EverDocIMessageBox.Show(string.Format(C.L.EverDocSettingsMobileError2, targetDataSource.Folder));

                            break;
                        default:
                            // A result value not listed above throws on the dispatcher thread.
                            throw new ArgumentOutOfRangeException();
                    }

                }));
            });
        }

        public MobileHelper.MobileDownloadResult CheckForMobileDocuments(bool forceCheck = false)
        {
            // Returns Success without downloading when the option is off and the call is not
            // forced. The timer checks the same option before it calls the command, and the
            // command always forces the check.
            if (!DownloadMobileDocumentsAtStartup && !forceCheck) return MobileHelper.MobileDownloadResult.Success;

            //first of all, check that we can use the saved data source
            var targetDataSource = _everDocBaseViewModel.DataSourceViewModels.FirstOrDefault(x => x.Guid == MobileTargetDataSource);
            // Falls back to the library data source when the saved target has no match, has a
            // blank folder, or is disabled, non-existing or not found.
            if (targetDataSource == null || string.IsNullOrWhiteSpace(targetDataSource.Folder) || targetDataSource.State == DataSourceState.Disabled || targetDataSource.State == DataSourceState.NonExistingFolder || targetDataSource.State == DataSourceState.FolderNotFound)
            {
                AbSettings.G.log("Could not find downloadTargetDataSource, using EverDocLibrary now.");
                targetDataSource = _everDocBaseViewModel.EverdocLibrary;
            }

            //download the available mobile documents
            return MobileHelper.DownloadAvailableMobileDocuments(targetDataSource);
        }

        /// <summary>
        /// Encodes the given text as a square QR image with a margin of 1. Callers pass 150×150 for
        /// store links and keep the 300×300 default for the device code.
        /// </summary>
        private static ImageSource GetQRCode(string id, int width = 300, int height = 300)
        {
            //first of all, generate a qr code from the unique id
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

            //then get the qr code as an ImageSource
            using (var bitmap = writer.Write(id))
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Saving leaves the stream positioned at its end, so it is rewound before WPF
                // reads it.
                bitmap.Save(memoryStream, ImageFormat.Png);
                var bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                memoryStream.Seek(0, SeekOrigin.Begin);
                bitmapimage.StreamSource = memoryStream;
                // OnLoad makes EndInit read the whole stream into the image, so disposing the
                // stream when the using block ends leaves the returned image intact.
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();

                return bitmapimage;
            }
        }
    }
}
