/*
 * Builds and maintains the top-level view-model collections: one DataSourceViewModel for each data
 * source of the environment service and one TagViewModel for each tag, kept in step with the
 * service's collections through CollectionChanged handlers. Construction runs in a fixed order.
 * Tags come first, then data sources, whose documents are wired to the tag view models, then scans
 * of the enabled sources, then a timer that saves and optimizes the library index whenever no scan
 * runs. A rescan for embedded images takes two calls: GatherDocumentsForRescan collects eligible
 * document Guids per source, and RescanForEmbeddedImages flags and persists them, then rescans the
 * enabled sources. Four lookup properties expose the library and cloud sources and re-raise
 * notifications when those sources change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AbCommons.ViewModels;
using AbDefault;
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;
using EverDoc.Database;
using EverDoc.Model;
using EverDoc.Model.Enums;
using EverDoc.Model.Messages;
using EverDoc.Services;
using EverDocCommons.Model.Enums;
using Easy.MessageHub;

// ReSharper disable once CheckNamespace
namespace EverDoc.ViewModel.ViewModels
{
    public sealed class EverDocViewModel : EverDocBaseViewModel
    {
        private readonly EverDocEnvironmentService _everDocEnvironmentService;
        private readonly DataSourceViewModel.Factory _dataSourceViewModelFactory;
        private readonly ILanguage _language;
        private ObservableCollection<DataSourceViewModel> _dataSourceViewModels;
        private ObservableCollection<TagViewModel> _tagViewModels;

        public ObservableCollection<DataSourceViewModel> DataSourceViewModels
        {
            get => _dataSourceViewModels;
            set => SetProperty(ref _dataSourceViewModels, value);
        }

        public ObservableCollection<TagViewModel> TagViewModels
        {
            get => _tagViewModels;
            set => SetProperty(ref _tagViewModels, value);
        }

        /// <summary>
        /// Returns the first source flagged as the library, or null when there is none; the three
        /// lookups below work the same way by source type.
        /// </summary>
        public DataSourceViewModel EverDocLibrary =>
            DataSourceViewModels.FirstOrDefault(dsvm => dsvm.IsEverDocLibrary);

        public DataSourceViewModel DropboxDataSource =>
            DataSourceViewModels.FirstOrDefault(dsvm => dsvm.SourceType == DataSourceType.Dropbox);

        public DataSourceViewModel OneDriveDataSource =>
            DataSourceViewModels.FirstOrDefault(dsvm => dsvm.SourceType == DataSourceType.OneDrive);

        public DataSourceViewModel GoogleDriveDataSource =>
            DataSourceViewModels.FirstOrDefault(dsvm => dsvm.SourceType == DataSourceType.GoogleDrive);

        /// <summary>
        /// Attached to the library source in InitDataSources, so a change to any property of that
        /// source also raises a change for EverDocLibrary; the three handlers below do the same for
        /// their sources.
        /// </summary>
        private void EverdocLibraryDataSourceOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs) =>
            InvokePropertyChanged(nameof(EverDocLibrary));

        private void DropboxDataSourceOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs) =>
            InvokePropertyChanged(nameof(DropboxDataSource));

        private void OneDriveDataSourceOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs) =>
            InvokePropertyChanged(nameof(OneDriveDataSource));

        private void GoogleDriveDataSourceOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs) =>
            InvokePropertyChanged(nameof(GoogleDriveDataSource));

        /// <summary>
        /// Keys are data source Guids and values are the Guids of that source's documents.
        /// GatherDocumentsForRescan fills it and MarkDocumentsForRescan drains it.
        /// </summary>
        private readonly Dictionary<string, List<string>> _toBeRescannedDocuments = new Dictionary<string, List<string>>();
        /// <summary>
        /// Starts true, so the first timer tick optimizes the index even when the index does not
        /// report that it is ready; it is cleared only after an optimization succeeds.
        /// </summary>
        private bool _initialOptimizationPending = true;
        /// <summary>
        /// Milliseconds between index checks.
        /// </summary>
        private const int _indexMonitorInterval = 30000;
        /// <summary>
        /// Held in a field so the timer stays reachable and keeps firing.
        /// </summary>
        private Timer _indexMonitorTimer;
        /// <summary>
        /// 1 while an optimization runs, so a tick that comes before it ends starts no second one.
        /// </summary>
        private int _optimizationRunning;

        /// <summary>
        /// Initialize runs inside the constructor, so tags, data sources, initial scans and the
        /// index timer are all set up when construction returns.
        /// </summary>
        public EverDocViewModel(IAbLog log, IMessageHub messageHub, ILanguage language, EverDocEnvironmentService everDocEnvironmentService, DataSourceViewModel.Factory dataSourceViewModelFactory)
            : base(log, messageHub)
        {
            _everDocEnvironmentService = everDocEnvironmentService;
            _dataSourceViewModelFactory = dataSourceViewModelFactory;
            _language = language;
            Initialize();
        }

        /// <summary>
        /// Read by CheckIndex on a timer thread to hold off optimization while any source is in the
        /// Scanning state.
        /// </summary>
        public bool AnythingScanning()
        {
            return DataSourceViewModels.Any(dsvm => dsvm.State == DataSourceState.Scanning);
        }

        public void InitIndexMonitor()
        {
            // The first check comes 500 ms after start, then every 30000 ms, on thread-pool
            // threads.
            _indexMonitorTimer = new Timer(CheckIndex, null, 500, _indexMonitorInterval);
        }

        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();
            // Each RefreshDataSources message starts the same scan pass as the second step of
            // RescanForEmbeddedImages, without marking any documents.
            _messageHub.Subscribe<RefreshDataSources>(msg =>
            {
                RefreshDataSources();
            });
        }

        private void Initialize()
        {
            App.SplashScreen.AddMessage(AbstractApplication.Language.GetTranslation("EverDoc.SplashScreen.InitDataSources"));
            // Tags must exist before data sources, because InitDataSources hands TagViewModels to
            // every document; the timer starts last, once the sources it checks are in place.
            InitTags();
            InitDataSources();
            InitIndexMonitor();
        }

        private void InitDataSources()
        {
            // The document-tag map is read from the database once and shared by every view model
            // built here. Sources added later receive null instead.
            var documentTags = DbDocumentTagsOperations.GetDocumentTagsAsDictionary(_log);
            _log?.Info("Initializing data sources...");
            // Select is lazy; the factory runs when the ObservableCollection below enumerates it.
            var dataSourceViewModels = _everDocEnvironmentService.DataSources.Select(dataSource =>
                _dataSourceViewModelFactory.Invoke(this, dataSource, documentTags));
            DataSourceViewModels = new ObservableCollection<DataSourceViewModel>(dataSourceViewModels);
            // Hooked only after the initial collection is built, so sources added later reach the
            // view through DataSourcesOnCollectionChanged.
            _everDocEnvironmentService.DataSources.CollectionChanged += DataSourcesOnCollectionChanged;
            _log?.Info("Initializing tag view models for data sources...");
            int dataSourceProcessedCount = 0;
            HeartbeatLogger logHeartbeat = HeartbeatLogger.StartNew(_log, 10_000, "Heartbeat: ");
            foreach (var dataSourceViewModel in DataSourceViewModels)
            {
                dataSourceProcessedCount++;
                foreach (var documentViewModel in dataSourceViewModel.Files)
                {
                    documentViewModel.InitTagViewModels(TagViewModels);
                    // The doubled braces survive interpolation as a literal {0}, while
                    // dataSourceProcessedCount is inserted at once; Count is later read as the
                    // number of files processed.
                    logHeartbeat.Check($"Still initializing tag view models... (processed {{0}} files from {dataSourceProcessedCount} sources so far)");
                }
            }
            _log?.Info($"Done initializing tag view models. Processed {logHeartbeat.Count} files from {dataSourceProcessedCount} sources.");
            _log?.Info("Hooking data sources...");
            // Handlers go on the instances found now, so each of the four lookups must find a
            // source here. Each raise right after a hook pushes the current value to bindings.
            EverDocLibrary.PropertyChanged += EverdocLibraryDataSourceOnPropertyChanged;
            InvokePropertyChanged(nameof(EverDocLibrary));
            GoogleDriveDataSource.PropertyChanged += GoogleDriveDataSourceOnPropertyChanged;
            InvokePropertyChanged(nameof(GoogleDriveDataSource));
            OneDriveDataSource.PropertyChanged += OneDriveDataSourceOnPropertyChanged;
            InvokePropertyChanged(nameof(OneDriveDataSource));
            DropboxDataSource.PropertyChanged += DropboxDataSourceOnPropertyChanged;
            InvokePropertyChanged(nameof(DropboxDataSource));

            // Only enabled sources (Enabled == 1) in the Scanning or Ready state are scanned. A
            // failure in one source is logged and the loop moves on to the next.
            foreach (var dataSourceViewModel in DataSourceViewModels)
            {
                try
                {
                    if (dataSourceViewModel.State == DataSourceState.Scanning || dataSourceViewModel.State == DataSourceState.Ready)
                    {
                        if (dataSourceViewModel.Enabled == 1)
                        {
                            dataSourceViewModel.ScanCommand.Execute(null);
                        }
                    }
                }
                catch (Exception exception)
                {
                    _log?.Error($"Error while scanning data source ({dataSourceViewModel.Folder})",
                        exception);
                }
            }
            _log?.Info("Done initializing data sources.");
        }

        private void InitTags()
        {
            _log?.Info("Initializing tags...");
            var tagViewModels = _everDocEnvironmentService.Tags.Select(tag => new TagViewModel(_log, _messageHub, tag));
            // Sorted by name only here; tags added later through TagsOnCollectionChanged are
            // appended at the end.
            TagViewModels = new ObservableCollection<TagViewModel>(tagViewModels.OrderBy(tvm => tvm.Name));
            _everDocEnvironmentService.Tags.CollectionChanged += TagsOnCollectionChanged;
            _log?.Info("Done initializing tags.");
        }

        public void RefreshTagCounts()
        {
            // Queued on the UI thread, so it returns at once; nothing happens when there is no
            // current Application.
            Application.Current?.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                _everDocEnvironmentService.RefreshTagCounts();
                InvokePropertyChanged("TagViewModels");
            }));
        }

        /// <summary>
        /// Timer callback. It skips the pass while any source is scanning or an optimization still
        /// runs and tries again on the next tick; an optimization that throws leaves the pending
        /// flag set, so it is retried.
        /// </summary>
        private void CheckIndex(object state)
        {
            // Goes ahead on the first pass, or later only when the index reports it is ready. A
            // null service counts as not ready.
            if (_initialOptimizationPending || (_everDocEnvironmentService?.LibraryIndex.IsReadyToOptimize ?? false))
            {
                // Scanning is checked first, so the flag is never taken during a scan.
                // CompareExchange sets the flag to 1 only when it was 0, so only one caller wins
                // even if ticks overlap.
                if (!AnythingScanning() && Interlocked.CompareExchange(ref _optimizationRunning, 1, 0) == 0)
                {
                    // Runs on another task, so a slow optimization can outlast the 30 s interval;
                    // ticks that come before it finishes skip the pass.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            _log?.Info("Saving/optimizing index...");
                            _everDocEnvironmentService.LibraryIndex.OptimizeIndexAndSave();
                            _log?.Info("Done saving/optimizing index.");
                            _initialOptimizationPending = false;
                        }
                        catch (Exception exception)
                        {
                            _log?.Error("Error while optimizing and saving index", exception);
                        }
                        finally
                        {
                            // Released in finally, so a failed optimization does not block later
                            // ticks.
                            Interlocked.Exchange(ref _optimizationRunning, 0);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Runs off the calling thread. Marking comes before refreshing so the scans see the
        /// MarkForRescan flags; it marks nothing unless GatherDocumentsForRescan has filled the map
        /// first.
        /// </summary>
        public void RescanForEmbeddedImages()
        {
            Task.Factory.StartNew(() =>
            {
                MarkDocumentsForRescan();
                RefreshDataSources();
            });
        }

        private void RefreshDataSources()
        {
            _log?.Info("<RefreshDataSources>");
            // The same id ties the progress text published here to the RemoveProgressText below.
            var id = Guid.NewGuid().ToString();
            _messageHub.Publish(new UpdateProgressText(id, _language.GetTranslation("EverDoc.MainWindow.Refreshing"), ProgressBarPriority.General));

            Task.Factory.StartNew(() =>
            {
                foreach (DataSourceViewModel dataSourceViewModel in DataSourceViewModels)
                {
                    try
                    {
                        if (dataSourceViewModel.State == DataSourceState.Scanning || dataSourceViewModel.State == DataSourceState.Ready)
                        {
                            if (dataSourceViewModel.Enabled == 1)
                            {
                                dataSourceViewModel.ScanCommand.Execute(null);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        _log?.Error($"Unexpected error while rescanning '{dataSourceViewModel.Name}':", exception);
                    }
                }
            }).ContinueWith(a =>
            {
                Thread.Sleep(1_000);
                _messageHub.Publish(new RemoveProgressText(id));
            });
        }

        private void MarkDocumentsForRescan()
        {
            // Sources or documents no longer found by Guid are skipped silently. Each document
            // that is found is flagged and written to the database.
            foreach (var kvPair in _toBeRescannedDocuments)
            {
                DataSourceViewModel dsvm = DataSourceViewModels.FirstOrDefault(d => d.Guid == kvPair.Key);
                if (dsvm != null)
                {
                    foreach (string document in kvPair.Value)
                    {
                        DocumentViewModel dvm = dsvm.Files.FirstOrDefault(d => d.Guid == document);
                        if (dvm != null)
                        {
                            dvm.MarkForRescan = true;
                            DbDocumentOperations.Update(dvm.Document);
                        }
                    }
                }
            }

            // Cleared after the pass, so each gathered set is applied once.
            _toBeRescannedDocuments.Clear();
        }

        /// <summary>
        /// Collects the Guids of documents whose type is listed below; other types are ignored. A
        /// source with no matches gets no entry. Example: 3 matches in source A and 2 in source B
        /// return 5 and add two entries. Dictionary.Add throws if a source's Guid is already a key,
        /// which happens when this runs twice before MarkDocumentsForRescan clears the map.
        /// </summary>
        public int GatherDocumentsForRescan()
        {
            int marked = 0;
            foreach (DataSourceViewModel dataSourceViewModel in DataSourceViewModels)
            {
                List<string> newDocumentsList = new List<string>();
                foreach (var fileViewModel in dataSourceViewModel.Files)
                {
                    switch (fileViewModel.Type)
                    {
                        case DocumentType.Gif:
                        case DocumentType.Png:
                        case DocumentType.Jpg:
                        case DocumentType.Jpeg:
                        case DocumentType.Bmp:
                        case DocumentType.Pdf:
                        case DocumentType.Doc:
                        case DocumentType.Docx:
                        case DocumentType.Rtf:
                        case DocumentType.Odt:
                        case DocumentType.Xls:
                        case DocumentType.Xlsx:
                        case DocumentType.Ods:
                        case DocumentType.Txt:
                            newDocumentsList.Add(fileViewModel.Guid);
                            break;
                    }
                }

                if (newDocumentsList.Count > 0)
                {
                    marked += newDocumentsList.Count;
                    _toBeRescannedDocuments.Add(dataSourceViewModel.Guid, newDocumentsList);
                }
            }

            return marked;
        }

        private void DataSourcesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Collection events can come from non-UI threads, so additions and removals run on the
            // dispatcher; an addition is waited for, so the adder finds the new source's view
            // model to scan it. Reset clears at once on the calling thread.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:

                    if (e.NewItems != null)
                    {
                        Application.Current.Dispatcher.Invoke(new ThreadStart(() =>
                        {
                            foreach (DataSource dataSource in e.NewItems)
                            {
                                // Sources added at run time get null instead of the preloaded
                                // document-tag map.
                                DataSourceViewModels.Add(_dataSourceViewModelFactory.Invoke(this, dataSource, null));
                            }
                        }));
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:

                    if (e.OldItems != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                        {
                            foreach (DataSource dataSource in e.OldItems)
                            {
                                // Matched by Guid. When nothing matches, Remove is given null and
                                // leaves the collection unchanged.
                                DataSourceViewModel dsvm = DataSourceViewModels.FirstOrDefault(d => d.Guid == dataSource.Guid);
                                DataSourceViewModels.Remove(dsvm);
                            }
                        }));
                    }
                    break;

                // Replace and Move are ignored, while any action outside these five throws.
                case NotifyCollectionChangedAction.Replace:
                    break;

                case NotifyCollectionChangedAction.Move:
                    break;

                case NotifyCollectionChangedAction.Reset:
                    DataSourceViewModels.Clear();
                    break;

                default:
                    throw new NotSupportedException($"{e.Action} is not a supported {nameof(NotifyCollectionChangedAction)} value");
            }

            // Raised after every handled action. For Remove it can come before the queued removal
            // has run.
            InvokePropertyChanged(nameof(DataSourceViewModels));
        }

        /// <summary>
        /// Mirrors the service's tag collection. Additions and removals are queued on the
        /// dispatcher without waiting, Reset clears at once on the calling thread, and no property
        /// change is raised afterwards.
        /// </summary>
        private void TagsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:

                    if (e.NewItems != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                        {
                            foreach (Tag tag in e.NewItems)
                            {
                                TagViewModel tvm = new TagViewModel(_log, _messageHub, tag);
                                // Appended at the end, so the list is no longer sorted by name.
                                TagViewModels.Add(tvm);
                            }
                        }));
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:

                    if (e.OldItems != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                        {
                            foreach (Tag tag in e.OldItems)
                            {
                                // Matched by Guid; when nothing matches, Remove is given null and
                                // changes nothing.
                                TagViewModel tvm = TagViewModels.FirstOrDefault(t => t.Guid == tag.Guid);
                                TagViewModels.Remove(tvm);
                            }
                        }));
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                    break;

                case NotifyCollectionChangedAction.Move:
                    break;

                case NotifyCollectionChangedAction.Reset:
                    TagViewModels.Clear();
                    break;

                default:
                    throw new NotSupportedException($"{e.Action} is not a supported {nameof(NotifyCollectionChangedAction)} value");
            }
        }
    }
}
