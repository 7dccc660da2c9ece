using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AbCommons.Commands;
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EverDoc.Helpers;
using EverDoc.Model;
using EverDoc.Model.Enums;
using EverDoc.Model.Messages;
using EverDoc.Models.StaticDataSources;
using EverDoc.Services;
using EverDoc.View.Controls.InternalMessageBox;
using ZetaLongPaths;

namespace EverDoc.ViewModel.ViewModels
{
    /// <summary>
    /// The view of one data source: its documents as <see cref="DocumentViewModel"/>s, the part of
    /// them that passes the main filter pipe, and the scan, save, re-initialise and move jobs.
    /// </summary>
    public sealed class DataSourceViewModel : EverDocBaseViewModel
    {
        private readonly ILanguage _language;
        private readonly EverDocViewModel _everDocViewModel;
        private readonly EverDocEnvironmentService _everDocEnvironmentService;
        private readonly DataSourceService _dataSourceService;
        private readonly MoveDataSourceViewModel.Factory _moveDataSourceViewModelFactory;
        private ObservableCollection<DocumentViewModel> _files;
        private ObservableCollection<DocumentViewModel> _filteredFiles;
        private bool _visible = true;

        public delegate DataSourceViewModel Factory(EverDocViewModel everDocViewModel, DataSource dataSource, IDictionary<string, IEnumerable<Tag>> documentTags);

        public DataSource DataSource { get; }

        public string Guid => DataSource.Guid;

        public string Name => DataSource.Name;

        public string Folder => DataSource.Folder;

        public string Text => DataSource.Text;

        public DataSourceType SourceType => (DataSourceType)DataSource.SourceType;

        public bool IsEverDocLibrary => SourceType == DataSourceType.EverDocLibrary;

        public int Enabled => DataSource.Enabled;

        public DataSourceState State
        {
            get => DataSource.State;
            set => DataSource.State = value;
        }

        /// <summary>
        /// Whether the source's section is expanded in the folder list; kept in memory only.
        /// </summary>
        public bool Visible
        {
            get => _visible;
            set => SetProperty(ref _visible, value);
        }

        public ObservableCollection<DocumentViewModel> Files
        {
            get => _files;
            private set => SetProperty(ref _files, value);
        }

        public ObservableCollection<DocumentViewModel> FilteredFiles
        {
            get => _filteredFiles;
            private set => SetProperty(ref _filteredFiles, value);
        }

        public ICommand ScanCommand { get; }

        public DataSourceViewModel(IAbLog log, IMessageHub messageHub, ILanguage language, EverDocEnvironmentService everDocEnvironmentService,
            DataSourceService dataSourceService, MoveDataSourceViewModel.Factory moveDataSourceViewModelFactory,
            EverDocViewModel everDocViewModel, DataSource dataSource, IDictionary<string, IEnumerable<Tag>> documentTags)
            : base(log, messageHub)
        {
            _language = language;
            _everDocViewModel = everDocViewModel;
            _everDocEnvironmentService = everDocEnvironmentService;
            _dataSourceService = dataSourceService;
            _moveDataSourceViewModelFactory = moveDataSourceViewModelFactory;
            DataSource = dataSource;

            Files = new ObservableCollection<DocumentViewModel>(DataSource.Files.Select(document => CreateDocumentViewModel(document, documentTags)));
            SetFilteredFiles();

            DataSource.Files.CollectionChanged += OnDocumentsCollectionChanged;
            DataSource.PropertyChanged += (sender, args) => InvokePropertyChanged(args.PropertyName);

            // Scans run on a worker thread; State tells when one is running.
            ScanCommand = new RelayCommand(_ => Task.Factory.StartNew(() => Scan()));
        }

        /// <summary>
        /// Files written into the library by the program itself (scans, imports, a move) are added
        /// by the writer; the library's folder watcher is paused meanwhile.
        /// </summary>
        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();
            _messageHub.Subscribe<StopFileSystemWatcher>(msg =>
            {
                if (msg.DataSourceViewModel == this && DataSource is EverDocLibraryDataSource library) library.PauseFileSystemWatcher();
            });
            _messageHub.Subscribe<StartFileSystemWatcher>(msg =>
            {
                if (msg.DataSourceViewModel == this && DataSource is EverDocLibraryDataSource library) library.ResumeFileSystemWatcher();
            });
        }

        private DocumentViewModel CreateDocumentViewModel(Document document, IDictionary<string, IEnumerable<Tag>> documentTags = null)
        {
            return new DocumentViewModel(_log, _messageHub, _language, _everDocViewModel, _dataSourceService, _everDocEnvironmentService, document, documentTags);
        }

        /// <summary>
        /// Keeps <see cref="Files"/> in step with the model's documents. Scans add documents on
        /// worker threads, so the bound collections are replaced rather than changed in place.
        /// </summary>
        private void OnDocumentsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var files = new List<DocumentViewModel>(Files);
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    files.AddRange(e.NewItems.Cast<Document>().Select(document => CreateDocumentViewModel(document)));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    var removed = new HashSet<Document>(e.OldItems.Cast<Document>());
                    files.RemoveAll(dvm => removed.Contains(dvm.Document));
                    break;
                default:
                    files = DataSource.Files.Select(document => files.FirstOrDefault(dvm => dvm.Document == document) ?? CreateDocumentViewModel(document)).ToList();
                    break;
            }

            Files = new ObservableCollection<DocumentViewModel>(files);
            SetFilteredFiles();
        }

        /// <summary>
        /// Applies the main view's filter pipe to this source's documents.
        /// </summary>
        public void SetFilteredFiles()
        {
            FilteredFiles = new ObservableCollection<DocumentViewModel>(MainContentViewModel.FilterPipe.Filter(Files));
        }

        /// <summary>
        /// Tells bindings that the documents or their tags changed and filters them again.
        /// </summary>
        public void NotifyFilesChanged()
        {
            InvokePropertyChanged(nameof(Files));
            SetFilteredFiles();
        }

        /// <summary>
        /// Imports the files of the folder that the source does not hold yet, then re-indexes the
        /// documents marked for rescan. Runs on the calling thread; a source that is already
        /// scanning is left alone.
        /// </summary>
        public void Scan(bool showNotifications = false, IEnumerable<Tag> tags = null)
        {
            if (State == DataSourceState.Scanning || string.IsNullOrWhiteSpace(Folder))
            {
                return;
            }

            if (!ZlpIOHelper.DirectoryExists(Folder))
            {
                State = DataSourceState.FolderNotFound;
                return;
            }

            _log?.Info($"Scanning data source '{Name}'...");
            State = DataSourceState.Scanning;
            try
            {
                var crawler = new DirectoryCrawler(_log, _messageHub, _everDocEnvironmentService, _dataSourceService, DataSource);
                crawler.ScanAndAddToDataSource(() =>
                {
                    if (DataSource.InitialScan && State == DataSourceState.Scanning)
                    {
                        DataSource.InitialScan = false;
                        DataSource.Save();
                    }
                }, showNotifications, tags);

                foreach (var document in DataSource.Files.Where(d => d.Rescan).ToList())
                {
                    if (State != DataSourceState.Scanning)
                    {
                        break;
                    }
                    _dataSourceService.RescanDocument(document);
                }
            }
            finally
            {
                State = DataSourceState.Ready;
                _log?.Info($"Done scanning data source '{Name}'.");
            }
        }

        public void Save()
        {
            DataSource.Save();
        }

        /// <summary>
        /// Points the library at another folder and imports what that folder holds.
        /// </summary>
        public bool ReInitialize(string folder, bool removeDocumentsFromDataSource = true)
        {
            if (DataSource is not EverDocLibraryDataSource library)
            {
                return false;
            }

            _log?.Info($"Re-initializing '{Name}' on '{folder}'...");
            if (!library.ReInitialize(folder, removeDocumentsFromDataSource))
            {
                return false;
            }

            InvokePropertyChanged(nameof(Folder));
            Task.Factory.StartNew(() => Scan());
            return true;
        }

        /// <summary>
        /// Asks for a target folder and moves the source's files there.
        /// </summary>
        public void Move(object obj)
        {
            _log?.Info("<MoveDataSourceCommand>");
            var moveDataSourceViewModel = _moveDataSourceViewModelFactory(this);
            EverDocIMessageBox.Show(new MoveDataSourcePanel(moveDataSourceViewModel), MessageBoxButton.OKCancel, result =>
            {
                if (result == MessageBoxResult.OK && moveDataSourceViewModel.MoveCommand.CanExecute(null))
                {
                    moveDataSourceViewModel.MoveCommand.Execute(null);
                }
            });
        }

        public override string ToString() => Name;
    }
}
