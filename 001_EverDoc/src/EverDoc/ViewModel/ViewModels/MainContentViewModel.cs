/*
 * Runs the main content area of the window. It keeps the folder list in step with the enabled data
 * sources, and it turns text, tag, no-keyword and document-type choices into filters in a filter
 * pipe that every instance shares through a static property. Each filter change goes through
 * AddFilter or RemoveFilter, which edit the pipe and then call UpdateViewModelsForFiltering so
 * each listed data source recomputes its filtered files. Tag choices move TagViewModels between
 * the available and active lists, in step with the TagFilters in the pipe. The no-keyword mode
 * clears those tags before it adds its own filter. Folder list changes come from the data source
 * collection and from each data source's State changes; the State changes are applied later
 * through the UI dispatcher.
 */
namespace EverDoc.ViewModel.ViewModels
{
    // ///////////////////////////////////////////////////////////////////////
    // using directives
    #region using directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using AbCommons.Commands;

    using AbLog.Commons.Interfaces;

    using EverDoc.Helpers;
    using EverDoc.Model;
    using EverDoc.Model.Enums;
    using EverDoc.Model.FilterPipe;
    using EverDoc.Model.FilterPipe.Implementations;
    using EverDoc.Model.Messages;
    using EverDoc.Services;

    using Easy.MessageHub;

    using EverDocCommons.Model.Enums;
    
    #endregion

    /// <summary><seealso cref="EverDocBaseViewModel"/> class for the whole MainContent section of MainWindow (tag filter controls, left folder list, data grid, ...).</summary>
    public sealed class MainContentViewModel : EverDocBaseViewModel
    {
        // ///////////////////////////////////////////////////////////////////////
        // fields
        #region fields

        private readonly EverDocEnvironmentService _everDocEnvironmentService;
        /// <summary>
        /// Called as _folderListFactory(this, dataSource) to build one folder list entry for a data
        /// source, whether the source is added at startup, by collection change or on a State
        /// change.
        /// </summary>
        private readonly AbFolderListItemViewModel.Factory _folderListFactory;
        /// <summary>
        /// Builds a TextFilter from the trimmed search string; SetTextFilter is its only caller.
        /// </summary>
        private readonly TextFilter.Factory _textFilterFactory;

        private bool _showDragDropOverlay; // show or hide drag and drop overlay indication

        private bool _showImportReport; // show or hide import report control

        private bool _showOnlyDocumentsWithoutKeywords; // show only docs without keywords

        private bool _showProgressBar; // show or hide progress bar control

        /// <summary>
        /// Set while ResetDocumentTypeFilter changes many items at once, so
        /// DocumentTypeFilterItemChanged skips the per-item filter rebuild until the last item is
        /// set.
        /// </summary>
        private bool _isBulkChangingDocumentTypeFilters;

        private TagViewModel _selectedFilterTagItem; // selected in filter drop down box (not committed yet - not part of collection)

        #endregion fields

        // ///////////////////////////////////////////////////////////////////////
        // properties
        #region properties

        /// <summary>Gets a value from <see cref="_showDragDropOverlay"/> indicating whether drag and drop overlay is shown or not.</summary>
        public bool ShowDragDropOverlay
        {
            get => _showDragDropOverlay;
            set => SetProperty(ref _showDragDropOverlay, value);
        }

        public bool ShowProgressBar
        {
            get => _showProgressBar;
            set => SetProperty(ref _showProgressBar, value);
        }

        /// <summary>
        /// Switching on first returns every active tag to the available list and removes its
        /// TagFilter, so the no-keyword filter never runs together with tag filters. Switching off
        /// removes the first NoTagFilter found in the pipe.
        /// </summary>
        public bool ShowOnlyDocumentsWithoutKeywords
        {
            get => _showOnlyDocumentsWithoutKeywords;

            set
            {
                _showOnlyDocumentsWithoutKeywords = value;

                if (_showOnlyDocumentsWithoutKeywords)
                {
                    ResetTagFilter(true);

                    AddFilter(new NoTagFilter());
                    UpdateViewModelsForFiltering();
                }
                else
                {
                    RemoveNoTagFilter();
                }

                // Raised on every set, even when the value is unchanged, because the setter
                // assigns the field directly instead of calling SetProperty.
                InvokePropertyChanged(nameof(ShowOnlyDocumentsWithoutKeywords));
            }
        }

        public bool ShowImportReport
        {
            get => _showImportReport;

            set => SetProperty(ref _showImportReport, value);
        }

        /// <summary>
        /// Backs the "all types" check box. The getter is true only when every item is checked, and
        /// also when the list is empty. The setter rechecks or unchecks every item through
        /// ResetDocumentTypeFilter, which leads to one filter rebuild.
        /// </summary>
        public bool AreAllFileTypesChecked
        {
            get => DocumentTypeFilterItems.All(i => i.Checked);

            set => ResetDocumentTypeFilter(value);
        }

        #endregion properties

        // ///////////////////////////////////////////////////////////////////////
        // commands
        #region commands

        public ICommand SetTextFilterCommand { get; private set; }

        public ICommand ClearTextFilterCommand { get; private set; }

        public ICommand AddTagFilterCommand { get; private set; }

        public ICommand ShowDataSourcesSettingCommand { get; private set; }

        public ICommand ShowKeywordSettingCommand { get; private set; }

        public ICommand RemoveAllFiltersCommand { get; private set; }

        #endregion commands

        // ///////////////////////////////////////////////////////////////////////
        // job-focused properties
        #region job-focused properties

        /// <summary>List of all <see cref="DataSourceViewModel"/>s to be displayed in the FoldersList (only folders and other enabled <see cref="DataSourceViewModel"/>s).</summary>
        public ObservableCollection<AbFolderListItemViewModel> AbFolderListItemViewModels { get; private set; }

        /// <summary>List of document type filter items.</summary>
        public ObservableCollection<DocumentTypeFilterItem> DocumentTypeFilterItems { get; private set; }

        /// <summary>Dependency injected <see cref="EverDocViewModel"/>.</summary>
        public EverDocViewModel EverDocViewModel { get; }

        /// <summary>List of <see cref="TagViewModel"/> items shown in the filter.</summary>
        public ObservableCollection<TagViewModel> ActiveFilterTagViewModels { get; private set; }

        /// <summary>List of all <see cref="TagViewModel"/>s still available for actual filtering.</summary>
        public ObservableCollection<TagViewModel> AvailableFilterTagViewModels { get; private set; }

        /// <summary>Dependency injected <see cref="GridSplitterViewModel"/>.</summary>
        public GridSplitterViewModel GridSplitterViewModel { get; }

        #endregion job-focused properties

        // ///////////////////////////////////////////////////////////////////////
        // constructors & destructors
        #region constructors & destructors

        public MainContentViewModel(

                IAbLog log,
                IMessageHub messageHub,
                EverDocViewModel everDocViewModel,
                EverDocEnvironmentService everDocEnvironmentService,
                AbFolderListItemViewModel.Factory folderListFactory,
                TextFilter.Factory textFilterFactory,
                GridSplitterViewModel gridSplitterViewModel) : base(log, messageHub)
        {
            EverDocViewModel = everDocViewModel;

            _everDocEnvironmentService = everDocEnvironmentService;
            _folderListFactory = folderListFactory;
            _textFilterFactory = textFilterFactory;

            GridSplitterViewModel = gridSplitterViewModel;

            // InitCommands must run before anything sets SelectedFilterTagItem, because that
            // setter executes AddTagFilterCommand. DocumentTypeFilterItems stays null until
            // InitDocumentTypeFilter runs, so AreAllFileTypesChecked cannot be read before that.
            InitAbFolderListViewModels();
            InitTagFilter();
            InitCommands();
            InitDocumentTypeFilter();
        }

        #endregion constructors & destructors

        // ///////////////////////////////////////////////////////////////////////
        // static members
        #region static members

        public static FilterPipe<DocumentViewModel> FilterPipe { get; } = new(new List<DocumentViewModel>()); // filter pipe instance that is filled with global documentViewModels

        #endregion static members

        // ///////////////////////////////////////////////////////////////////////
        // msgHub CENTRAL HANDLING
        #region msgHub CENTRAL HANDLING

        protected override void SubscribeToMessages()
        {
            // Keeps the base class subscriptions, then adds the ones this view model handles.
            base.SubscribeToMessages();

            _messageHub.Subscribe<HideImportReportControl>(_ => ShowImportReport = false);

            _messageHub.Subscribe<RemoveTagFilter>(RemoveTagFilter);

            _messageHub.Subscribe<ShowProgressBar>(msg => ShowProgressBar = msg.Show);

            _messageHub.Subscribe<ShowImportReportControl>(_ => ShowImportReport = true);

            _messageHub.Subscribe<ClearTextFilter>(msg => ClearTextFilter(msg.TextBox));
        }

        #endregion msgHub CENTRAL HANDLING

        // ///////////////////////////////////////////////////////////////////////
        // methods
        #region methods

        #region SetupMethods

        private void InitAbFolderListViewModels()
        {
            AbFolderListItemViewModels = new ObservableCollection<AbFolderListItemViewModel>();

            // && binds tighter than ||, so a source is listed when it is (not Disabled and Enabled
            // == 1), or when it is the EverDoc library, whatever its state.
            foreach (var dsvm in EverDocViewModel.DataSourceViewModels.Where(dsvm => dsvm.State != DataSourceState.Disabled && dsvm.Enabled == 1 || dsvm.IsEverDocLibrary))
                AbFolderListItemViewModels.Add(_folderListFactory(this, dsvm));

            // The later handlers keep the list in step: additions and removals come through
            // CollectionChanged, and enable or disable changes come through each item's
            // PropertyChanged, which is attached to every source, listed or not.
            EverDocViewModel.DataSourceViewModels.CollectionChanged += OnDataSourceViewModelCollectionChanged;

            foreach (var dsvm in EverDocViewModel.DataSourceViewModels)
                dsvm.PropertyChanged += OnDataSourceViewModelChanged;
        }

        private void InitTagFilter()
        {
            ActiveFilterTagViewModels = [];

            // Starts as a copy of all tags, so adding a tag to the filter removes it here without
            // touching EverDocViewModel.TagViewModels.
            AvailableFilterTagViewModels = new ObservableCollection<TagViewModel>(EverDocViewModel.TagViewModels);

            // Later tag additions and removals are passed to TagCollectionHelper together with
            // both filter lists, so the available and active lists follow the master tag list.
            EverDocViewModel.TagViewModels.CollectionChanged += (s, e) => { TagCollectionHelper.TagCollectionChanged(s, e, EverDocViewModel, AvailableFilterTagViewModels, ActiveFilterTagViewModels); };
        }

        private void InitCommands()
        {
            SetTextFilterCommand = new RelayCommand(SetTextFilter);

            ClearTextFilterCommand = new RelayCommand(ClearTextFilter);

            AddTagFilterCommand = new RelayCommand(AddTagFilter);

            ShowDataSourcesSettingCommand = new RelayCommand(ShowDataSourcesSetting);

            ShowKeywordSettingCommand = new RelayCommand(ShowKeywordSetting);

            // CanRemoveAllFilters keeps this command disabled while the pipe holds no filter.
            RemoveAllFiltersCommand = new RelayCommand(RemoveAllFilters, CanRemoveAllFilters);
        }

        private void InitDocumentTypeFilter()
        {
            DocumentTypeFilterItems = [];

            foreach (var documentType in _everDocEnvironmentService.TextProcessors.SupportedDocumentTypes)
            {
                var docTypeFilter = new DocumentTypeFilterItem(documentType, true);
                // The handler is attached before the item is added. Every type starts checked, so
                // at startup the pipe holds no DocumentTypeFilter.
                docTypeFilter.PropertyChanged += DocumentTypeFilterItemChanged;

                // add collection items
                DocumentTypeFilterItems.Add(docTypeFilter);
            }
        }

        #endregion SetupMethods

        #region EventHandlers

        /// <summary>
        /// Handles additions and removals of whole data sources. Replace and Move leave the folder
        /// list as it is. Reset clears the folder list. Because all five defined actions have a
        /// case, only an undefined action value reaches the exception.
        /// </summary>
        private void OnDataSourceViewModelCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                        foreach (var obj in e.NewItems)
                        {
                            var dataSourceViewModel = (DataSourceViewModel)obj;
                            // Every source is watched, so one added disabled is listed once enabled.
                            dataSourceViewModel.PropertyChanged += OnDataSourceViewModelChanged;
                            // On add, only State is checked, not Enabled; a source added while
                            // Disabled is listed later through OnDataSourceViewModelChanged.
                            if (dataSourceViewModel.State != DataSourceState.Disabled)
                            {
                                AbFolderListItemViewModels.Add(_folderListFactory(this, dataSourceViewModel));
                            }    
                        }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                        foreach (var obj in e.OldItems)
                        {
                            var dataSourceViewModel = (DataSourceViewModel)obj;
                            dataSourceViewModel.PropertyChanged -= OnDataSourceViewModelChanged;
                            if (dataSourceViewModel.State != DataSourceState.Disabled)
                            {
                                // Entries are matched by Guid and SourceType together. If none
                                // matches, FirstOrDefault gives null and Remove returns false
                                // without changing the list.
                                AbFolderListItemViewModels.Remove(AbFolderListItemViewModels.FirstOrDefault(fli => fli.DataSourceViewModel.Guid == dataSourceViewModel.Guid && fli.DataSourceViewModel.SourceType == dataSourceViewModel.SourceType));
                            }
                        }

                    break;

                case NotifyCollectionChangedAction.Replace:
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // Only the folder list is cleared here; handlers on the removed sources stay
                    // attached.
                    AbFolderListItemViewModels.Clear();
                    break;

                case NotifyCollectionChangedAction.Move:
                    break;

                default:
                    throw new NotSupportedException($"{e.Action} is not a supported {nameof(NotifyCollectionChangedAction)} value");
            }
        }

        /// <summary>
        /// Reacts only to State and Visible changes. On a State change the Enabled value decides
        /// the action: 0 removes the entry, 1 adds it if missing, and any other value does nothing.
        /// The list edits are queued with Dispatcher.BeginInvoke, so they run on the UI thread
        /// after the handler returns.
        /// </summary>
        private void OnDataSourceViewModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(DataSourceViewModel.State)))
            {
                if (sender is DataSourceViewModel dataSourceViewModel)
                {
                    // snapshot of the current folder list items; the dispatched lambdas look again
                    // in the list itself, as other queued changes may have run before them
                    List<AbFolderListItemViewModel> folderListSnapshot = new(AbFolderListItemViewModels);
                    if (dataSourceViewModel.Enabled == 0)
                    {
                        // The queued removal looks up the entry when it runs. If the entry is
                        // already gone, Remove receives null and does nothing.
                        Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                        {
                            AbFolderListItemViewModels.Remove(AbFolderListItemViewModels.FirstOrDefault(fli => fli.DataSourceViewModel.Guid == dataSourceViewModel.Guid && fli.DataSourceViewModel.SourceType == dataSourceViewModel.SourceType));
                        }));
                    }
                    else if (dataSourceViewModel.Enabled == 1)
                    {
                        // An item is added only when no item with the same Guid and SourceType is
                        // in the snapshot, nor in the list when the add runs.
                        if (folderListSnapshot.FirstOrDefault(fli => fli.DataSourceViewModel.Guid == dataSourceViewModel.Guid && fli.DataSourceViewModel.SourceType == dataSourceViewModel.SourceType) == null)
                        {
                            // The check is repeated inside the queued action. Two State changes in
                            // a row can both pass the snapshot check before either add runs, and
                            // the second check stops the second add. Without it, the same source
                            // would be listed twice.
                            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                            {
                                if (AbFolderListItemViewModels.FirstOrDefault(fli => fli.DataSourceViewModel.Guid == dataSourceViewModel.Guid && fli.DataSourceViewModel.SourceType == dataSourceViewModel.SourceType) == null)
                                    AbFolderListItemViewModels.Add(_folderListFactory(this, dataSourceViewModel));
                            }));
                        }
                    }
                }
            }
            else if (e.PropertyName.Equals(nameof(DataSourceViewModel.Visible)))
            {
                // A Visible change rebuilds no entries; it only notifies bindings on the whole
                // folder list.
                InvokePropertyChanged(nameof(AbFolderListItemViewModels));
            }
        }

        private void DocumentTypeFilterItemChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(DocumentTypeFilterItem.Checked)))
            {
                // During a bulk reset only the final item triggers the rebuild; see
                // ResetDocumentTypeFilter.
                if (_isBulkChangingDocumentTypeFilters)
                    return;

                InvokePropertyChanged(nameof(AreAllFileTypesChecked));
                UpdateDocumentTypeFilter();
            }
        }

        #endregion EventHandlers

        #region facadeMethods

        /// <summary>Brings <see cref="AbFolderListItemViewModel"/> with matching guid to focus and toggles its data grid.</summary>
        /// <param name="guid"></param>
        public void ShowDataSourceByGuid(string guid)
        {
            // Matches by Guid only, unlike the list handlers, which also compare SourceType, so
            // the first entry with that Guid wins. No match means nothing happens, for example
            // when the source was removed after a state change.
            var abFolderListItemViewModel = AbFolderListItemViewModels.FirstOrDefault(fli => fli.DataSourceViewModel.Guid.Equals(guid));

            // Prevent crash from state change
            if (abFolderListItemViewModel != null)
            {
                abFolderListItemViewModel.ScrollToDataSourceCommand.Execute(null);
                abFolderListItemViewModel.ToggleDataGridCommand.Execute(null);
            }
        }

        #endregion facadeMethods

        #region localMethods

        #region textFilter

        /// <summary>Tries to apply new single <see cref="TextFilter"/> according to given <see cref="TextFilter"/>
        /// string, removes any other <see cref="TextFilter"/> that may be already in pipe.</summary>
        private void SetTextFilter(object obj)
        {
            _log?.Info("<SetTextFilterCommand>");

            var filterString = obj as string;

            // remove old filter with each keystroke
            _log?.Info("Removing previous text filters.");
            // AllFilters wraps the live pipe collection, so ToArray takes a snapshot first;
            // removing from the collection while enumerating it would throw. Each RemoveFilter
            // also refreshes all folder entries.
            foreach (var textFilter in AllFilters.Where(f => f is TextFilter).ToArray())
                RemoveFilter(textFilter);
            _log?.Info("Done removing old text filters.");

            // Null, a non-string parameter or an empty string only clears the filter. A
            // whitespace-only string passes this check and adds a filter whose text is empty after
            // Trim. The logged length is the length before trimming.
            if (!string.IsNullOrEmpty(filterString))
            {
                _log?.Info($"Setting text filter for {filterString.Length}-letter expression...");
                AddFilter(_textFilterFactory(filterString.Trim()));
                _log?.Info($"Done setting text filter.");
            }
        }

        /// <summary>Simply clears search text box and removes all <see cref="TextFilter"/>s.</summary>
        private void ClearTextFilter(object obj)
        {
            _log?.Info("<ClearTextFilterCommand>");

            // The parameter is a TextBox when the call comes from the ClearTextFilter message or
            // the command; any other object skips the text reset and still removes the
            // TextFilters.
            if (obj is TextBox textBox)
                textBox.Text = "";

            foreach (var textFilter in AllFilters.Where(f => f is TextFilter).ToArray())
                RemoveFilter(textFilter);
        }

        #endregion textFilter

        #region tagFilter

        /// <summary>Adds new <see cref="TagViewModel"/> filter for documents.</summary>
        private void AddTagFilter(object obj)
        {
            // The command parameter is ignored; the tag comes from SelectedFilterTagItem, whose
            // setter runs this command before it clears the field. When the command runs on its
            // own, the field is null and nothing happens.
            var tag = SelectedFilterTagItem;
            if (tag != null)
            {
                // This removes a NoTagFilter before the TagFilter is added, so the two never
                // filter together.
                ShowOnlyDocumentsWithoutKeywords = false;

                AddFilter(new TagFilter { FilterParameters = tag });

                ActiveFilterTagViewModels.Add(tag);
                AvailableFilterTagViewModels.Remove(tag);

                InvokePropertyChanged(nameof(ActiveFilterTagViewModels));
                InvokePropertyChanged(nameof(AvailableFilterTagViewModels));
            }
        }

        /// <summary>Removes a <see cref="TagViewModel"/> filter according to selected tag removal button.</summary>
        public void RemoveTagFilter(RemoveTagFilter obj)
        {
            _log?.Info("<RemoveTagFilterCommand>");

            if (obj.TagViewModel != null)
            {
                // Removes only the first filter whose parameters are this tag, using the snapshot
                // from ToArray for the same reason as in SetTextFilter.
                foreach (var filter in AllFilters.ToArray())
                    if (filter.FilterParameters is TagViewModel tagViewModel && tagViewModel == obj.TagViewModel)
                    {
                        RemoveFilter(filter);
                        break;
                    }

                // The tag moves back to the available list even when no matching filter was found
                // in the pipe.
                ActiveFilterTagViewModels.Remove(obj.TagViewModel);
                AvailableFilterTagViewModels.Add(obj.TagViewModel);

                InvokePropertyChanged(nameof(ActiveFilterTagViewModels));
                InvokePropertyChanged(nameof(AvailableFilterTagViewModels));
            }
        }

        #endregion tagFilter

        #region settings

        /// <summary>Switch utilization to data sources setting view (kind of a facade to control end users' focus on usage).</summary>
        private void ShowDataSourcesSetting(object obj)
        {
            _log?.Info("<ShowDataSourcesSettingCommand>");

            // The main window switches to the settings view first, so the second message can pick
            // the data sources page inside it.
            _messageHub.Publish(new SwitchView(ViewNames.SettingsView, ViewContainer.MainWindow));

            _messageHub.Publish(new SwitchView(ViewNames.SettingsDataSourcesView, ViewContainer.SettingsView));
        }

        /// <summary>Switch utilization to keyword setting view (kind of a facade to control end users' focus on usage).</summary>
        private void ShowKeywordSetting(object obj)
        {
            _log?.Info("<ShowKeywordSettingCommand>");

            _messageHub.Publish(new SwitchView(ViewNames.SettingsView, ViewContainer.MainWindow));

            _messageHub.Publish(new SwitchView(ViewNames.SettingsKeywordView, ViewContainer.SettingsView));
        }

        #endregion settings

        #region allFilter

        /// <summary>Simply returns if any <see cref="IFilter{T}"/> is contained within <see cref="AllFilters"/></summary>
        private bool CanRemoveAllFilters(object obj)
        {
            // Checks the live pipe, so any filter counts, including text, tag, no-tag and
            // document-type filters.
            return AllFilters.Any();
        }

        /// <summary>Removes all filters from the pipe.</summary>
        private void RemoveAllFilters(object obj)
        {
            _log?.Info("<RemoveAllFiltersCommand>");

            // The pipe is emptied first, so the resets that follow find nothing left to remove.
            // They only put the UI state back: tags return to the available list, all types are
            // rechecked, and the search box is cleared.
            FilterPipe.RemoveFilters();

            // removeFilter stays false, as the tag filters are already gone from the pipe.
            ResetTagFilter();

            _messageHub.Publish(new ResetDateFilter());

            // Rechecking all types triggers one UpdateDocumentTypeFilter, which finds every item
            // checked and adds no filter.
            ResetDocumentTypeFilter();

            ClearTextFilter(obj);

            ShowOnlyDocumentsWithoutKeywords = false;

            // Applies the empty filter
            UpdateViewModelsForFiltering();
        }

        #endregion allFilter

        /// <summary>Set selected tagViewModel item in filter drop down box and then commit to <see cref="AddTagFilterCommand"/> for consistency.</summary>
        public TagViewModel SelectedFilterTagItem
        {
            // Selecting an item in the drop-down applies it at once. The setter stores the value,
            // runs AddTagFilterCommand, which reads this field, and then sets it back to null so
            // the same tag can be chosen again.
            get => _selectedFilterTagItem;

            set
            {
                _selectedFilterTagItem = value;
                if (_selectedFilterTagItem != null)
                {
                    AddTagFilterCommand.Execute(_selectedFilterTagItem);
                    _selectedFilterTagItem = null;
                }
            }
        }

        /// <summary>Sets search text for search text box.</summary>
        public string? SearchText { get; set; }

        #endregion localMethods

        #region filter

        /// <summary>Get all filters currently in <see cref="FilterPipe"/>.</summary>
        public ReadOnlyObservableCollection<IFilter<DocumentViewModel>> AllFilters => new(FilterPipe.Filters);

        /// <summary>Removes an <see cref="IFilter{DocumentViewModel}"/> and applies changes.</summary>
        /// <param name="filter"></param>
        public void RemoveFilter(IFilter<DocumentViewModel> filter)
        {
            // Every add or remove refreshes all folder entries at once. Callers that remove
            // several filters in a loop cause one refresh per filter.
            FilterPipe.RemoveFilter(filter);
            UpdateViewModelsForFiltering();
        }

        /// <summary>Adds an <see cref="IFilter{DocumentViewModel}"/> and applies changes.</summary>
        /// <param name="filter"></param>
        public void AddFilter(IFilter<DocumentViewModel> filter)
        {
            FilterPipe.AddFilter(filter);
            UpdateViewModelsForFiltering();
        }

        private void UpdateDocumentTypeFilter()
        {
            _log?.Info("Updating document type filter...");
            // All existing DocumentTypeFilters are removed and one is rebuilt from the current
            // check boxes. Example: types A, B and C with only B unchecked give one filter with
            // parameters {B}; with all three checked, no filter is added.
            foreach (var filter in AllFilters.ToArray().OfType<DocumentTypeFilter>())
                RemoveFilter(filter);

            // FilterParameters is a deferred LINQ query over DocumentTypeFilterItems, so each time
            // it is enumerated it reads the items' Checked values as they are at that moment.
            if (DocumentTypeFilterItems.Any(fi => !fi.Checked))
                AddFilter(new DocumentTypeFilter() { FilterParameters = DocumentTypeFilterItems.Where(fi => !fi.Checked).Select(x => x.DocumentType) });

            _log?.Info("Done updating document type filter.");
        }

        private void ResetTagFilter(bool removeFilter = false)
        {
            // Enumerating ActiveFilterTagViewModels is allowed here because RemoveFilter changes
            // only the pipe; the active list is cleared after the loop.
            foreach (var tagViewModel in ActiveFilterTagViewModels)
            {
                AvailableFilterTagViewModels.Add(tagViewModel);

                if (removeFilter)
                {
                    var filter = AllFilters.FirstOrDefault(f => f.FilterParameters is TagViewModel filterTagViewModel && filterTagViewModel == tagViewModel);
                    if(filter is not null)
                        RemoveFilter(filter);
                }
            }

            ActiveFilterTagViewModels.Clear();

            InvokePropertyChanged(nameof(ActiveFilterTagViewModels));
            InvokePropertyChanged(nameof(AvailableFilterTagViewModels));
        }

        private void RemoveNoTagFilter()
        {
            // Finds only the first NoTagFilter, so at most one is removed per call.
            var noTagFilter = FilterPipe.Filters.FirstOrDefault(f => f is NoTagFilter);
            if (noTagFilter != null)
                RemoveFilter(noTagFilter);
        }

        private void ResetDocumentTypeFilter(bool isChecked = true)
        {
            // The try/finally makes sure the flag is cleared even if a Checked setter throws, so
            // later check box changes still rebuild the filter.
            _isBulkChangingDocumentTypeFilters = true;
            try
            {
                // Items from index 1 on change silently. Leaving item 0 for last, outside the
                // flag, gives one Checked notification that raises AreAllFileTypesChecked and
                // rebuilds the filter once. Example: with five types, four change silently and the
                // fifth triggers the single rebuild.
                foreach (var documentTypeFilterItem in DocumentTypeFilterItems.Skip(1))
                    documentTypeFilterItem.Checked = isChecked;
            }
            finally
            {
                _isBulkChangingDocumentTypeFilters = false;
            }

            // This indexes the first item, so the list needs at least one supported document type.
            DocumentTypeFilterItems[0].Checked = isChecked;
        }

        /// <summary>Forces all affected <see cref="AbFolderListItemViewModel"/>s to perform changes according to new filter / filter removal.</summary>
        public void UpdateViewModelsForFiltering()
        {
            _log?.Info($"Updating {AbFolderListItemViewModels.Count} folder view models for filtering...");

            // Each data source recomputes its filtered files against the shared pipe; after the
            // loop, one notification on the list refreshes the bindings.
            foreach (var abFolderListItemViewModel in AbFolderListItemViewModels)
            {
                // invoking property changes to update view models within new filter parameters
                abFolderListItemViewModel.DataSourceViewModel.SetFilteredFiles();
            }

            // invoke property changed enforce update of all abFolderListItemViewModels for filtering.
            InvokePropertyChanged(nameof(AbFolderListItemViewModels));

            _log?.Info("Done updating folder view models for filtering.");
        }

        #endregion filter
    }

    #endregion methods
}
