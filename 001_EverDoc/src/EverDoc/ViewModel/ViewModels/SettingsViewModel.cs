/*
 * Backs the settings screen. The printer choice, desktop link and OCR options are written straight
 * into AppSettings, and each change is saved at once. Tags for a new data source move between an
 * available list and an attached list. The commands cover data sources, the library folder,
 * backup, the setup wizard, tags and system information. The constructor must run in its fixed
 * order: dependencies first, then commands, startup settings and the printer list, then the tag
 * collections. Message subscriptions come last, so their handlers never see missing collections.
 */
using AbCommons.Commands;
using AbCommons.Helper;
using AbCommons.Interfaces;
using AbCommons.Models;
using AbCommons.ViewModels;
using static AbDefault.AbstractApplication;
using AbDefault.Model;
using AbDefault.ViewModel.ViewModels.Settings;
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;
using AbRegistration;
using AbWizard;
using AbWizard.Screens;
using EverDoc.View.Controls.InternalMessageBox;
using EverDoc.Helpers;
using EverDoc.Model;
using EverDoc.Model.Enums;
using EverDoc.Model.Messages;
using EverDoc.Models.StaticDataSources;
using EverDoc.Services;
using EverDoc.View.Windows;
using EverDoc.Wizard.Screens;
using EverDocCommons.Model;
using EverDocEnvironment.Helper;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Easy.MessageHub;
using System.Drawing.Printing;
using ZetaLongPaths;


namespace EverDoc.ViewModel.ViewModels
{
    /// <summary>
    /// ViewModel class for the settings window/tab. Here all view alterations and logic are combined. 
    /// </summary>
    public sealed class SettingsViewModel : SettingsViewModelBase
    {
        private readonly IAbLog _log;
        private readonly IMessageHub _messageHub;
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly EverDocEnvironmentService _everDocEnvironmentService;
        /// <summary>
        /// AppSettings is the store behind several bound properties. Each of their setters saves it
        /// immediately instead of waiting for a separate save step.
        /// </summary>
        private readonly AppSettings _appSettings;
        private readonly AppInformation _appInformation;

        private Color _selectedTagColor;
        private DataSourceType _selectedType;
        private MicrosoftOfficeEnvironment _microsoftOfficeEnvironment;
        private OpenLibreOfficeEnvironment _openLibreOfficeEnvironment;
        /// <summary>
        /// Cache for the printer caption shown in the list. The DefaultPrinterName getter fills it
        /// lazily and the setter compares against it to skip unchanged values.
        /// </summary>
        private string _defaultPrinterName;
        /// <summary>
        /// Folder chosen for the next data source. AddDataSource clears it and CanAddDataSource
        /// enables the add command only while it is non-blank.
        /// </summary>
        private string _path;

        public string SelectedView
        {
            get => _selectedView;
            set => SetProperty(ref _selectedView, value);
        }

        /// <summary>
        /// Starts on the general page. SelectView and SwitchView messages replace it with another
        /// page name.
        /// </summary>
        private string _selectedView = "SettingsGeneralView";

        public MicrosoftOfficeEnvironment MicrosoftOfficeEnvironment
        {
            get => _microsoftOfficeEnvironment;
            set => SetProperty(ref _microsoftOfficeEnvironment, value);
        }

        public OpenLibreOfficeEnvironment OpenLibreOfficeEnvironment
        {
            get => _openLibreOfficeEnvironment;
            set => SetProperty(ref _openLibreOfficeEnvironment, value);
        }

        public string Path
        {
            get => _path;
            set => SetProperty(ref _path, value);
        }

        private string _selectedTagItem;
        public string SelectedTagItem
        {
            get => _selectedTagItem;
            set
            {
                _selectedTagItem = value;

                // Acts only on a non-null name that is not already attached, compared
                // case-insensitively. Re-selecting an attached tag leaves the field holding that
                // name.
                if (_selectedTagItem != null && AttachedTagItems.Any(tvm => tvm.Name.Equals(_selectedTagItem, StringComparison.InvariantCultureIgnoreCase)) is false)
                {
                    // An existing tag is moved, not copied, from available to attached. Picking
                    // "invoice" while "Invoice" is available moves that one instance.
                    var availableTagToMove = AvailableTagItems.FirstOrDefault(tvm => tvm.Name.Equals(_selectedTagItem, StringComparison.InvariantCultureIgnoreCase));
                    if (availableTagToMove != null)
                    {
                        AttachedTagItems.Add(availableTagToMove);
                        AvailableTagItems.Remove(availableTagToMove);
                    }
                    else
                    {
                        // An unknown, non-blank name creates a new tag in the environment and
                        // attaches a fresh view model for it. A blank name creates nothing, but
                        // the counts below are still refreshed.
                        if (string.IsNullOrWhiteSpace(_selectedTagItem) == false)
                        {
                            var tagToAdd = new Tag(_selectedTagItem);
                            _everDocEnvironmentService.AddTag(tagToAdd);
                            AttachedTagItems.Add(new TagViewModel(_log, _messageHub, tagToAdd));
                        }

                        EverDocViewModel.RefreshTagCounts();
                    }

                    // Resetting to null lets the same name be entered again later, and the getter
                    // then reports null.
                    _selectedTagItem = null;
                }
            }
        }

        public string DefaultPrinterName
        {
            get
            {
                // The getter also writes the field: a saved printer wins, then the last chosen
                // value, then the first list entry (the "no forwarding" caption) once the list is
                // filled. The empty name that "no forwarding" saves counts as none. While the list
                // is still empty the field stays null.
                return _defaultPrinterName = (string.IsNullOrEmpty(_appSettings.DefaultPrinter) ? null : _appSettings.DefaultPrinter) ?? 
                                             _defaultPrinterName ?? (
                                                 PrinterList.Count > 0 ? 
                                                     _defaultPrinterName = PrinterList[0] : 
                                                     _defaultPrinterName);
            }
            set
            {
                // Assigning the current value is ignored, so nothing is saved or notified.
                if (_defaultPrinterName != value)
                {
                    _defaultPrinterName = value;

                    // PrinterList[0] is the translated no-forwarding caption. Choosing it stores
                    // an empty printer name and turns physical printing off. That empty name is
                    // what the getter later treats as no saved printer.
                    if (_defaultPrinterName != null && _defaultPrinterName.Equals(PrinterList[0]))
                    {
                        _appSettings.DefaultPrinter = "";
                        _appSettings.UsePhysicalPrinter = false;
                    }
                    else
                    {
                        _appSettings.DefaultPrinter = value;
                        _appSettings.UsePhysicalPrinter = true;
                    }

                    _appSettings.Save();
                    // Settings are saved before the print-job redirection helper is called, and
                    // bindings are notified last.
                    PrinterHelper.SetPrintJobRedirection(_log, null);
                    InvokePropertyChanged();
                }
            }
        }

        public DataSourceType SelectedType
        {
            get => _selectedType;
            set => SetProperty(ref _selectedType, value);
        }

        public bool CreateDesktopLink
        {
            get => _appSettings.CreateDesktopLink;
            set
            {
                // Turning the option on saves and creates the link right away. Turning it off only
                // saves the flag; no code here removes an existing link.
                _appSettings.CreateDesktopLink = value;
                _appSettings.Save();

                if (_appSettings.CreateDesktopLink)
                {
                    EverDocLibraryDataSource.CreateDesktopLinkToEverDocLibrary(_log, EverDocViewModel.EverDocLibrary.Folder);
                }
                InvokePropertyChanged();
            }
        }

        public bool OcrEmbeddedImages
        {
            get => _appSettings.OcrEmbeddedImages;
            set
            {
                _appSettings.OcrEmbeddedImages = value;
                _appSettings.Save();
                // Documents indexed so far hold no text of their images: offer to rescan them.
                if (value && _appSettings.ShowRescanDialog)
                {
                    // The true flag goes with the rescan dialog request; RescanForEmbeddedImages
                    // publishes the same dialog with false.
                    _messageHub.Publish(new ShowDialog(Dialog.Rescan, true));
                }
                InvokePropertyChanged();
            }
        }

        public Color SelectedTagColor
        {
            get => _selectedTagColor;
            set
            {
                SetProperty(ref _selectedTagColor, value);
                // SelectedTagBrush is computed from the color, so it gets no change notice of its
                // own and must be raised here.
                InvokePropertyChanged("SelectedTagBrush");
            }
        }

        /// <summary>
        /// Builds a new brush on every read from the current color.
        /// </summary>
        public SolidColorBrush SelectedTagBrush => new SolidColorBrush(SelectedTagColor);

        /// <summary>
        /// Tags chosen for the next data source. Each TagViewModel sits in either this list or
        /// AvailableTagItems and is moved between them.
        /// </summary>
        public ObservableCollection<TagViewModel> AttachedTagItems { get; set; }

        public ObservableCollection<TagViewModel> AvailableTagItems { get; set; }

        /// <summary>
        /// Once filled, index 0 holds the no-forwarding caption and the remaining entries are
        /// installed printers, without one named EverDoc.
        /// </summary>
        public ObservableCollection<string> PrinterList { get; set; }

        /// <summary>
        /// Eight swatches taken from the application resources Tag1Color to Tag8Color.
        /// </summary>
        public ObservableCollection<Color> TagColorItems { get; set; }

        public EverDocViewModel EverDocViewModel { get; }

        public ICommand SelectViewCommand { get; set; }
        public ICommand GoBackCommand { get; set; }
        public ICommand AddDataSourceCommand { get; set; }
        public ICommand SearchDataSourceFolderCommand { get; set; }
        public ICommand StartBackupCommand { get; set; }
        public ICommand StartWizardCommand { get; set; }
        public ICommand GoToLibraryFolderCommand { get; set; }
        public ICommand SetNewLibraryFolderCommand { get; set; }
        public ICommand ReinitializeEverDocLibraryCommand { get; set; }
        public ICommand MoveEverDocLibraryCommand { get; set; }
        public ICommand AddTagCommand { get; set; }
        public ICommand RenameTagCommand { get; set; }
        public ICommand DeleteTagCommand { get; set; }
        public ICommand RemoveTagFromNewDataSourceCommand { get; set; }
        public ICommand ToggleDropboxCommand { get; set; }
        public ICommand ToggleOneDriveCommand { get; set; }
        public ICommand ToggleGoogleDriveCommand { get; set; }
        public ICommand CollectSystemInformationCommand { get; set; }
        public ICommand RemoveDataSourceCommand { get; set; }
        public ICommand RescanForEmbeddedImagesCommand { get; set; }

        /// <summary>
        /// The base class gets the language through an `as` cast, so any ILanguage that is not an
        /// AbLanguage.Language reaches it as null. It also gets the registered user email.
        /// </summary>
        public SettingsViewModel(
            IAbLog log,
            IMessageHub messageHub,
            ILanguage language,
            EverDocViewModel everDocViewModel,
            MainWindowViewModel mainWindowViewModel,
            EverDocEnvironmentService everDocEnvironmentService,
            AppSettings appSettings,
            AppInformation appInformation
        ) : base(
            appInformation,
            appSettings,
            log,
            language as AbLanguage.Language,
            AbRegistrationFacade.GetUserEmail(),
            null)
        {
            _log = log;
            _messageHub = messageHub;
            EverDocViewModel = everDocViewModel;
            _mainWindowViewModel = mainWindowViewModel;
            _everDocEnvironmentService = everDocEnvironmentService;
            _appSettings = appSettings;
            _appInformation = appInformation;

            // EverDocViewModel must be assigned before InitCommands, which binds the library Move
            // method. _appSettings must be set before InitPrinterList, which reads the saved
            // printer.
            InitCommands();
            InitOtherSettings();
            InitPrinterList();

            MicrosoftOfficeEnvironment = _everDocEnvironmentService.MicrosoftOfficeEnvironment;
            OpenLibreOfficeEnvironment = _everDocEnvironmentService.OpenLibreOfficeEnvironment;

            AttachedTagItems = new ObservableCollection<TagViewModel>();
            // Every known tag starts as available and none start attached.
            AvailableTagItems = new ObservableCollection<TagViewModel>(EverDocViewModel.TagViewModels);
            TagColorItems = new ObservableCollection<Color>(GetTagColors());

            //Add or remove elements if the user adds or removes tags
            EverDocViewModel.TagViewModels.CollectionChanged += (s, e) =>
            {
                // Keeps both tag lists in step when tags are added to or removed from the global
                // tag collection.
                TagCollectionHelper.TagCollectionChanged(s, e, EverDocViewModel, AvailableTagItems, AttachedTagItems);
            };

            // Subscribing last means incoming messages always find the tag collections built.
            SubscribeToMessages();
        }

        // Subscribe to relevant messages
        private void SubscribeToMessages()
        {
            // The handler ignores switch requests aimed at other view containers.
            _messageHub.Subscribe<SwitchView>(SwitchView);
            // Message-driven twin of RemoveTagFromNewDataSourceCommand, used by views that publish
            // instead of binding the command.
            _messageHub.Subscribe<RemoveTagFromNewDataSource>(msg => RemoveTagFromNewDataSource(msg.TagViewModel));
        }

        // Set actions for different commands
        private void InitCommands()
        {
            // A lambda wraps the call because CollectSystemInformation takes no parameter.
            CollectSystemInformationCommand = new RelayCommand(_ => CollectSystemInformation(), CanCollectSystemInformation);
            SelectViewCommand = new RelayCommand(SelectView);
            GoBackCommand = new RelayCommand(GoBack);
            SearchDataSourceFolderCommand = new RelayCommand(SearchDataSourceFolder);
            AddDataSourceCommand = new RelayCommand(AddDataSource, CanAddDataSource);
            SetNewLibraryFolderCommand = new RelayCommand(SetNewLibraryFolder);
            StartBackupCommand = new RelayCommand(StartBackup);
            StartWizardCommand = new RelayCommand(StartWizard);
            GoToLibraryFolderCommand = new RelayCommand(GoToLibraryFolder, CanGoToLibraryFolder);
            AddTagCommand = new RelayCommand(AddTag, CanAddTag);
            RenameTagCommand = new RelayCommand(RenameTag);
            DeleteTagCommand = new RelayCommand(DeleteTag);
            RemoveTagFromNewDataSourceCommand = new RelayCommand(RemoveTagFromNewDataSource);
            ReinitializeEverDocLibraryCommand = new RelayCommand(ReInitializeEverDocLibrary);
            ToggleDropboxCommand = new RelayCommand(ToggleDropbox);
            ToggleOneDriveCommand = new RelayCommand(ToggleOneDrive);
            ToggleGoogleDriveCommand = new RelayCommand(ToggleGoogleDrive);
            RemoveDataSourceCommand = new RelayCommand(RemoveDataSource);
            RescanForEmbeddedImagesCommand = new RelayCommand(RescanForEmbeddedImages);
            // The method group binds to the library instance present now. If EverDocLibrary is
            // later replaced, the command still calls Move on the earlier object.
            MoveEverDocLibraryCommand = new RelayCommand(EverDocViewModel.EverDocLibrary.Move);
        }

        private void InitOtherSettings()
        {
            // At startup the desktop link is recreated whenever the saved option is on.
            if (CreateDesktopLink)
            {
                try
                {
                    EverDocLibraryDataSource.CreateDesktopLinkToEverDocLibrary(_log, EverDocViewModel.EverDocLibrary.Folder);
                }
                catch (FormatException fe)
                {
                    _log?.Error("Error while creating desktop link", fe);
                    // Going through the property saves false. Because the new value is false, the
                    // setter does not try to create the link again.
                    CreateDesktopLink = false;
                }
                InvokePropertyChanged(nameof(CreateDesktopLink));
            }
        }

        private void InitPrinterList()
        {
            _log?.Info("Initializing printer list...");

            PrinterList = new ObservableCollection<string>();

            string previousPrinterName = null;
            // The list is still empty here, so the getter returns the saved printer or null. A
            // saved "" gives null, a saved "HP" gives "HP".
            if (DefaultPrinterName != null)
            {
                previousPrinterName = DefaultPrinterName;
            }

            try
            {
                // With no installed printers nothing is added, not even the caption.
                if (PrinterSettings.InstalledPrinters.Count > 0)
                {
                    _log?.Info(string.Format("Investigating {0} installed printers...", PrinterSettings.InstalledPrinters.Count));

                    // The caption is added first so it always takes index 0.
                    PrinterList.Add(_language.GetTranslation("EverDoc.Settings.GeneralWindow.PrinterNoForwarding"));

                    // The EverDoc printer itself is excluded from the choices, matched
                    // case-insensitively.
                    foreach (string printer in PrinterSettings.InstalledPrinters.Cast<string>().Where(printer => !printer.Equals("EverDoc", StringComparison.OrdinalIgnoreCase)))
                    {
                        PrinterList.Add(printer);

                        if (printer.Equals(previousPrinterName))
                        {
                            // Re-selecting the saved printer is a no-op in the setter, because the
                            // getter already put the same name into the field. Nothing is saved
                            // again.
                            DefaultPrinterName = printer;
                        }
                    }

                    _log?.Info(string.Format("Done investigating printers. [{0} total]", PrinterList.Count));
                }
                if (previousPrinterName != null)
                {
                    // A saved printer named EverDoc is not in the list, so the choice falls back
                    // to the caption, which saves an empty printer and disables physical printing.
                    if (previousPrinterName.Equals("EverDoc", StringComparison.OrdinalIgnoreCase))
                    {
                        DefaultPrinterName = PrinterList[0];
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged, and the list keeps whatever entries were added before the
                // failure.
                _log?.Info(e);
            }

            // On a language change, only the caption at index 0 is retranslated; printer names
            // stay as they are.
            _language.LanguageChanged += (d => PrinterList[0] = _language.GetTranslation("EverDoc.Settings.GeneralWindow.PrinterNoForwarding"));
        }

        private void SwitchView(SwitchView obj)
        {
            if (obj.ViewContainer == ViewContainer.SettingsView)
            {
                _log?.Info("Switching SettingsView to '" + obj.View + "'...");

                // Tag counts are refreshed before the keyword page appears so it shows current
                // numbers.
                if (obj.View == "SettingsKeywordView")
                {
                    EverDocViewModel.RefreshTagCounts();
                }

                SelectedView = obj.View;
            }
        }

        private static List<Color> GetTagColors()
        {
            var colors = new List<Color>();

            // Resources are read in order Tag1Color to Tag8Color, giving exactly eight entries.
            for (int i = 1; i <= 8; i++)
            {
                Color tagColor = (Color)Application.Current.TryFindResource($"Tag{i}Color");
                colors.Add(tagColor);
            }

            return colors;
        }

        private void SelectView(object obj)
        {
            // The command parameter is the page name as a string; a null parameter leaves the page
            // unchanged.
            if (obj != null)
            {
                if ((string)obj == "SettingsKeywordView")
                {
                    EverDocViewModel.RefreshTagCounts();
                }

                SelectedView = (string)obj;
            }
        }

        private void ToggleDropbox(object obj)
        {
            _log?.Info("<ToggleDropboxCommand>");
            // The command parameter is the toggle's new bool state, passed on unchanged.
            ToggleStaticDataSource(DataSourceType.Dropbox, obj);
        }

        private void ToggleOneDrive(object obj)
        {
            _log?.Info("<ToggleOneDriveCommand>");
            ToggleStaticDataSource(DataSourceType.OneDrive, obj);
        }

        private void ToggleGoogleDrive(object obj)
        {
            _log?.Info("<ToggleGoogleDriveCommand>");
            ToggleStaticDataSource(DataSourceType.GoogleDrive, obj);
        }

        private void RemoveDataSource(object obj)
        {
            // Parameters that are not a DataSourceViewModel are ignored.
            if (obj is DataSourceViewModel dataSourceViewModel)
            {
                _log?.Info("<RemoveDataSourceCommand> [" + dataSourceViewModel.DataSource.Folder + "]");

                _everDocEnvironmentService.RemoveDataSource(dataSourceViewModel.DataSource);
            }
        }

        private void RescanForEmbeddedImages(object obj)
        {
            _log?.Info("<RescanForEmbeddedImagesCommand>");

            // Documents are collected before the rescan starts, and the dialog is published after
            // both calls return.
            EverDocViewModel.GatherDocumentsForRescan();
            EverDocViewModel.RescanForEmbeddedImages();
            _messageHub.Publish(new ShowDialog(Dialog.Rescan, false));
        }

        private void GoBack(object obj)
        {
            _log?.Info("<GoBackCommand>");

            // Returns to the main view by message rather than by touching the main window
            // directly.
            _messageHub.Publish(new SwitchView("MainView", ViewContainer.MainWindow));
        }

        private bool CanGoToLibraryFolder(object obj)
        {
            // The folder command is disabled while the library folder does not exist.
            return ZlpIOHelper.DirectoryExists(EverDocViewModel.EverDocLibrary.Folder);
        }

        private void GoToLibraryFolder(object obj)
        {
            _log?.Info("<GoToLibraryFolderCommand>");
            // Starts the library folder path as a process with empty arguments.
            System.Diagnostics.Process.Start(string.Format(EverDocViewModel.EverDocLibrary.Folder), "");
        }

        private void SearchDataSourceFolder(object obj)
        {
            _log?.Info("<SearchDataSourceFolderCommand>");

            var dialog = new VistaFolderBrowserDialog();

            // The picker opens at the current path when one is set. Cancelling leaves Path
            // unchanged.
            if (string.IsNullOrWhiteSpace(Path) == false)
            {
                dialog.SelectedPath = Path;
            }

            dialog.ShowNewFolderButton = true;

            if (dialog.ShowDialog() == true)
            {
                Path = dialog.SelectedPath;
            }
        }

        private bool CanAddDataSource(object obj)
        {
            return string.IsNullOrWhiteSpace(Path) == false;
        }

        private void AddDataSource(object obj)
        {
            _log?.Info("<AddDataSourceCommand>");

            // The path and a list copy of the attached tags are captured first. The UI state below
            // is reset before the background task runs, so the task must not read it.
            string path = Path;
            var tags = AttachedTagItems.Select(tvm => tvm.Tag).ToList();

            // Do the rest off the UI thread
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (IsPathValid(_log, EverDocViewModel, path))
                {
                    try
                    {
                        // An empty result means the source was not added, and then no scan is
                        // started.
                        string guid = _everDocEnvironmentService.AddDataSource(path, tags);

                        if (string.IsNullOrEmpty(guid) == false)
                        {
                            var ds = EverDocViewModel.DataSourceViewModels.FirstOrDefault(dsvm => dsvm.Guid == guid);
                            // The new source is found by its guid among the view models. If it is
                            // not there yet, no scan happens.
                            ds?.Scan(false, tags);
                        }   
                    }
                    catch (Exception e)
                    {
                        // Failures on the background thread are only logged; the user sees no
                        // message.
                        _log?.Info("Unexpected error adding data source '" + path + "' on thread:");
                        _log?.Info(e);
                    }
                }
            });

            // The form is reset immediately, whether or not validation on the background thread
            // later succeeds.
            Path = null; // Remove the path of the "added source"
            foreach (var tag in AttachedTagItems)   // Move the tags from "attached to available"
            {
                AvailableTagItems.Add(tag);
            }
            AttachedTagItems.Clear();   // Remove all selected tags
        }

        private void SetNewLibraryFolder(object obj)
        {
            _log?.Info("<SetNewLibraryFolderCommand>");

            var dialog = new VistaFolderBrowserDialog { ShowNewFolderButton = true };
            if (dialog.ShowDialog() == true)
            {
                // The chosen folder is passed with true, while ReInitializeEverDocLibrary passes
                // false for the current folder. A garbage collection is forced afterwards.
                EverDocViewModel.EverDocLibrary.ReInitialize(dialog.SelectedPath, true);
                GC.Collect();
            }
        }

        private void StartBackup(object obj)
        {
            _log?.Info("<StartBackupCommand>");

            // Trailing backslashes are stripped because the paths are later wrapped in quotes. A
            // backslash right before a closing quote would escape it in Windows argument parsing.
            string localAppDataPath = RemoveEndingSlash(ApplicationPathHelper.GetApplicationLocalAppDataPath(AppInformation));
            string everDocLibraryFolderPath = RemoveEndingSlash(EverDocViewModel.EverDocLibrary.Folder);

            bool closeEverDoc = true;
            // While any scan runs, the direct start is skipped and the user is asked instead. Yes
            // aborts all scanning sources, marks shutdown and starts the backup. No does nothing.
            if (EverDocViewModel.AnythingScanning())
            {
                closeEverDoc = false;
                EverDocIMessageBox.Show(Language.GetTranslation("EverDoc.QuitWhileScanning"), IMessageBoxImage.Question, MessageBoxButton.YesNo, result =>
                {
                    if (result == MessageBoxResult.Yes)
                    {
                        foreach (DataSource dataSource in _everDocEnvironmentService.DataSources.Where(ds => ds.State == DataSourceState.Scanning))
                        {
                            dataSource.State = DataSourceState.ScanAbort;
                        }

                        MainWindow.Instance.ShutdownOngoing = true;
                        ShutDownNowAndStartBackup(localAppDataPath, everDocLibraryFolderPath);
                    }
                });
            }

            if (closeEverDoc)
            {
                ShutDownNowAndStartBackup(localAppDataPath, everDocLibraryFolderPath);
            }
        }

        private void ShutDownNowAndStartBackup(string localAppDataPath, string everDocLibraryFolderPath)
        {
            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = "EverDocBackup.exe",
                WorkingDirectory = _appInformation.DebugMode ? "" : ApplicationPathHelper.GetApplicationPath(),
                Arguments = "\"" + localAppDataPath + "\" \"" + everDocLibraryFolderPath + "\"",
                UseShellExecute = false
            };

            System.Diagnostics.Process process = null;
            try
            {
                _log?.Info("Starting EverDocBackup.exe in '" + startInfo.WorkingDirectory + "'\nArgs: " + startInfo.Arguments);
                process = System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception e)
            {
                EverDocIMessageBox.Show(Language.GetTranslation("EverDoc.BackupWizard.CannotStart"));
                _log?.Error("Cannot start backup process.", e);
            }

            // The application closes only when the backup process actually started. On failure a
            // message is shown and the app stays open.
            if (process != null)
            {
                _mainWindowViewModel.CloseApplicationCommand.Execute(Application.Current.MainWindow);
            }
        }

        private void StartWizard(object obj)
        {
            _log?.Info("<StartWizardCommand>");

            var config = new WizardConfiguration
            {
                HeaderImage = new BitmapImage(new Uri("pack://application:,,,/EverDoc;component/Wizard/headerimage.png"))
                {
                    DecodePixelWidth = 640,
                    DecodePixelHeight = 96,
                },
                CaptionButtonNext = _language.GetTranslation("EverDoc.Next"),
                CaptionButtonFinish = _language.GetTranslation("EverDoc.Close"),
                CaptionButtonPrevious = _language.GetTranslation("EverDoc.Previous"),
                CaptionButtonAbort = _language.GetTranslation("EverDoc.MsgBox_Cancel")
            };

            config.AddScreen(new Introduction());
            // The printer and data-source screens use this view model as DataContext, so the
            // wizard edits the same properties as the settings page.
            config.AddScreen(new Printer {DataContext = this});
            config.AddScreen(new DataSources { DataContext = this });

            var wizardWindow = new WizardWindow(config);
            // The wizard is centred on the main window when there is one, otherwise on the screen.
            if (Application.Current.MainWindow != null)
            {
                wizardWindow.Owner = Application.Current.MainWindow;
                wizardWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                wizardWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            wizardWindow.Show();
        }

        private void AddTag(object obj)
        {
            if (obj is TextBox textBox)
            {
                var newTagString = textBox.Text;
                _log?.Info("<AddTagCommand> [" + newTagString + "]");

                // Blank text adds nothing but still clears the box. The duplicate check lives in
                // CanAddTag.
                if (string.IsNullOrWhiteSpace(newTagString) == false)
                {
                    // The new tag stores the selected color as its string form.
                    _everDocEnvironmentService.AddTag(new Tag(newTagString, SelectedTagColor.ToString()));
                }

                // Clear the textbox
                textBox.Clear();
            }
        }

        private bool CanAddTag(object obj)
        {
            if (obj is TextBox textBox)
            {
                var newTagString = textBox.Text;

                // An all-zero ARGB color, the default value of Color, blocks the command, as does
                // blank text.
                if (string.IsNullOrWhiteSpace(newTagString) ||
                    SelectedTagColor == Color.FromArgb(0, 0, 0, 0))
                {
                    return false;
                }

                // Check if the EverDocEnvironment already contains this tag
                return _everDocEnvironmentService.Tags.Any(t => t.Name.Equals(newTagString, StringComparison.InvariantCultureIgnoreCase)) == false;
            }

            return false;
        }

        private void RenameTag(object obj)
        {
            // The parameter is a two-item array: the TagViewModel first, then the new name.
            var argArray = (object[])obj;
            var tagViewModel = argArray[0] as TagViewModel;
            var newTagName = argArray[1] as string;

            _log?.Info("<RenameTagCommand> [" + tagViewModel.Name + "] => [" + newTagName + "]");

            if (tagViewModel != null && string.IsNullOrWhiteSpace(newTagName) == false)
            {
                _messageHub.Publish(new RenameTag(tagViewModel, newTagName));
                // Static notifications for Name and Files reach every bound view model at once, so
                // tags shown on files update too.
                BaseViewModel.InvokePropertyChangedStatic("Name");  //Update all bindings of each tag in every file to show the new name
                BaseViewModel.InvokePropertyChangedStatic("Files");
            }
        }

        private void DeleteTag(object obj)
        {
            if (obj is TagViewModel tagViewModel)
            {
                _log?.Info("<DeleteTagCommand> [" + tagViewModel.Name + "]");

                // Deletion is only requested by message; this method does not touch the local
                // lists.
                _messageHub.Publish(new DeleteTag(tagViewModel.Tag));
            }
        }

        private void RemoveTagFromNewDataSource(object obj)
        {
            if (obj is TagViewModel tagViewModel)
            {
                _log?.Info("<RemoveTagFromNewDataSourceCommand> [" + tagViewModel.Name + "]");

                // Remove the attached tag from the view
                AttachedTagItems.Remove(tagViewModel);
                // The tag goes back to the end of the available list.
                AvailableTagItems.Add(tagViewModel);
            }
        }

        private void ReInitializeEverDocLibrary(object obj)
        {
            _log?.Info("<ReInitializeEverDocLibraryCommand>");

            // Reinitializes in place with the current folder, passing false where
            // SetNewLibraryFolder passes true.
            EverDocViewModel.EverDocLibrary.ReInitialize(EverDocViewModel.EverDocLibrary.Folder, false);
        }

        private bool CanCollectSystemInformation(object obj)
        {
            // Enablement defers entirely to the base command.
            return base.CollectSystemInformationCommand.CanExecute(null);
        }

        private void CollectSystemInformation()
        {
            // The extra log files must be gathered before the base command builds its package.
            SetAdditionalLogfiles();
            base.CollectSystemInformationCommand.Execute(null);
        }

        private void SetAdditionalLogfiles()
        {
            try
            {
                // The list is rebuilt on each call from every *.txt file in local app data. On an
                // error it may stay empty or partial.
                AdditionalLogFiles.Clear();
                string appLocalDataPath = ApplicationPathHelper.GetApplicationLocalAppDataPath(_appInformation);
                var files = ZlpIOHelper.GetFiles(appLocalDataPath, "*.txt");
                AdditionalLogFiles.AddRange(files.Select(fi => fi.FullName).ToList());
            }
            catch (Exception e)
            {
                _log?.Error("Error while gathering additional log files for SystemInformation.zip", e);
            }
        }

        private void ToggleStaticDataSource(DataSourceType type, object obj)
        {
            DataSourceViewModel ds = null;
            bool toggle = (bool)obj;
            switch (type)
            {
                case DataSourceType.Dropbox:
                    ds = EverDocViewModel.DropboxDataSource;
                    break;
                case DataSourceType.OneDrive:
                    ds = EverDocViewModel.OneDriveDataSource;
                    break;
                case DataSourceType.GoogleDrive:
                    ds = EverDocViewModel.GoogleDriveDataSource;
                    break;
            }
            // Unknown types and missing sources are ignored.
            if (ds == null) return;

            // Enabling sets Ready and saves at once.
            if (toggle)
            {
                ds.State = DataSourceState.Ready;
                ds.Save();
                return;
            }

            // A running scan is first asked to abort. The source is disabled only once it reports
            // Ready again, via DsvOnPropertyChanged. An idle source is disabled and saved at once.
            if (ds.State == DataSourceState.Scanning)
            {
                ds.PropertyChanged += DsvOnPropertyChanged;
                ds.State = DataSourceState.ScanAbort;
            }
            else
            {
                ds.State = DataSourceState.Disabled;
                ds.Save();
            }
        }

        private void DsvOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (!(sender is DataSourceViewModel ds)) return;

            // Only a State change to Ready finishes the deferred disable; other property changes
            // are ignored.
            if (args.PropertyName.Equals("State")
                && ds.State == DataSourceState.Ready)
            {
                // The handler detaches itself first, so it fires once per abort request.
                ds.PropertyChanged -= DsvOnPropertyChanged;

                ds.State = DataSourceState.Disabled;
                ds.Save();
            }
        }

        /// <summary>
        /// Runs on a background thread from AddDataSource, so message boxes are queued on the
        /// dispatcher and the method returns without waiting for them.
        /// </summary>
        public static bool IsPathValid(IAbLog log, EverDocViewModel everDocViewModel, string path)
        {
            // Check if the path is readable
            if (ZlpIOHelper.DirectoryExists(path) == false)
            {
                Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() => EverDocIMessageBox.Show(Language.GetTranslation("EverDoc.DataSource.InvalidPath"))));
                return false;
            }

            // A folder that overlaps an existing source is refused, and the message names that
            // source.
            DataSourceViewModel dataSource = PathPartofDataSource(log, everDocViewModel, path);
            if (dataSource != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() => EverDocIMessageBox.Show(Language.GetTranslation("EverDoc.DataSource.PathAlreadyAdded") + "\n\n" + Language.GetTranslation("EverDoc.Settings.DataSourceContent.DataSources") + ": " + dataSource.Name)));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds the first source whose folder equals the path, contains it, or lies inside it.
        /// Sources without a folder are skipped. FullName values are compared with ordinal ==.
        /// </summary>
        private static DataSourceViewModel PathPartofDataSource(IAbLog log, EverDocViewModel everDocViewModel, string path)
        {
            foreach (DataSourceViewModel dsv in everDocViewModel.DataSourceViewModels)
            {
                if (dsv.Folder == null) continue;

                log?.Debug("Checking dataSource " + dsv.Folder);
                // Check if the old datasource is 'path' or one of its parents or children
                var oldDatasource = new ZlpDirectoryInfo(dsv.Folder);
                var newDataSource = new ZlpDirectoryInfo(path);

                // 1) Exactly the same
                if (oldDatasource.FullName == newDataSource.FullName)
                {
                    return dsv;
                }

                // 2) Check if it is in the up branch
                while (newDataSource.Parent?.FullName != null && string.IsNullOrWhiteSpace(newDataSource.Parent.FullName) == false)
                {
                    if (newDataSource.Parent.FullName == oldDatasource.FullName)
                    {
                        return dsv;
                    }

                    newDataSource = newDataSource.Parent;
                }

                // Reset
                oldDatasource = new ZlpDirectoryInfo(dsv.Folder);
                newDataSource = new ZlpDirectoryInfo(path);

                // 3) Check if it is in the down branch
                while (oldDatasource.Parent?.FullName != null && string.IsNullOrWhiteSpace(oldDatasource.Parent.FullName) == false)
                {
                    if (oldDatasource.Parent.FullName == newDataSource.FullName)
                    {
                        return dsv;
                    }

                    oldDatasource = oldDatasource.Parent;
                }
            }

            return null;
        }

        private static string RemoveEndingSlash(string s)
        {
            // Removes at most one trailing backslash: "C:\Lib\" becomes "C:\Lib", and "C:\Lib" is
            // returned unchanged.
            return s.EndsWith(@"\") ? s.Substring(0, s.Length - 1) : s;
        }
    }
}
