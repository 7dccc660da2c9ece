/*
 * Backs the main document view by keeping a list of folder items that mirrors the data sources of
 * the shared EverDocBaseViewModel. It turns user choices into filters in one static FilterPipe:
 * text, tags, a no-keywords switch, calendar dates, month, year and document types. Every filter
 * change goes through AddFilter or RemoveFilter, and each of those refreshes all listed folders
 * through UpdateViewModelsForFiltering. Each filter kind is rebuilt by removing all filters of its
 * exact type and adding new ones from the current selection. The constructor creates the commands
 * that property setters such as SelectedFilterTagItem execute.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AbGui;
using Everdoc.Models;
using Everdoc.Utils;
using Everdoc.Utils.FilterPipe;
using Everdoc.Utils.FilterPipe.Implementations;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using Everdoc.Controls;
using Everdoc.Controls.Content;
using Everdoc.ViewModels.Commands;
using EverDocOfficeEnv.Enums;

namespace Everdoc.ViewModels
{
    public class MainContentViewModel : ViewModelBase
    {
        private readonly EverDocBaseViewModel _everDocBaseViewModel;
        private bool _considerCalendarChecked;
        private bool _showDragDropOverlay;
        private bool _showProgressBar;
        private bool _showOnlyDocumentsWithoutKeywords = false;
        private ImportReportViewModel _importReportDataContext;
        private bool _showImportReport;
        private string _selectedMonth;
        private string _selectedYear;
        private SelectedDatesCollection _selectedDates;
        private TagViewModel _selectedFilterTagItem;

        #region Bindings

        public ICommand DateSelectionCommand { get; set; }
        public ICommand TriggerVisibilityCommand { get; set; }
        public ICommand ScrollToDataSourceCommand { get; set; }
        public ICommand SetTextFilterCommand { get; set; }
        public ICommand ClearTextFilterCommand { get; set; }
        public ICommand AddTagFilterCommand { get; set; }
        public ICommand RemoveTagFilterCommand { get; set; }
        public ICommand ShowDataSourcesSettingCommand { get; set; }
        public ICommand ShowKeywordSettingCommand { get; set; }
        public ICommand RemoveAllFiltersCommand { get; set; }

        public ObservableCollection<AbFolderListItemViewModel> AbFolderListItemViewModels { get; set; }
        public ObservableCollection<DocumentTypeFilterItem> DocumentTypeFilterItems { get; set; }
        public ObservableCollection<TagViewModel> ActiveFilterTagViewModels { get; set; }
        public ObservableCollection<TagViewModel> AvailableFilterTagViewModels { get; set; }

        public bool ConsiderCalendarChecked
        {
            get { return _considerCalendarChecked; }
            set
            {
                if (_considerCalendarChecked != value)
                {
                    // The field is stored before ResetDateFilter runs. The nested
                    // ConsiderCalendarChecked = false at the end of the reset, and any false
                    // computed by the month and year setters, then meet the equality check and
                    // return instead of starting another reset.
                    _considerCalendarChecked = value;
                    //Remove date filers and reset MonthComboBox and YearComboBox
                    if (!_considerCalendarChecked)
                    {
                        ResetDateFilter();
                    }

                    InvokePropertyChanged("ConsiderCalendarChecked");
                }
            }
        }

        public bool ShowDragDropOverlay
        {
            get { return _showDragDropOverlay; }
            set
            {
                _showDragDropOverlay = value;
                InvokePropertyChanged("ShowDragDropOverlay");
            }
        }

        public bool ShowProgressBar
        {
            get { return _showProgressBar; }
            set
            {
                _showProgressBar = value;
                InvokePropertyChanged("ShowProgressBar");
            }
        }

        public bool ShowOnlyDocumentsWithoutKeywords
        {
            get { return _showOnlyDocumentsWithoutKeywords; }
            set
            {
                // There is no equality check, so every assignment runs its branch. True first
                // moves all active tags back and drops their TagFilters before adding a
                // NoTagFilter, so the two kinds do not stand together; AddTagFilter sets this to
                // false for the same reason.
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

                InvokePropertyChanged("ShowOnlyDocumentsWithoutKeywords");
            }
        }

        public ImportReportViewModel ImportReportDataContext
        {
            get { return _importReportDataContext; }
            set
            {
                _importReportDataContext = value;
                InvokePropertyChanged("ImportReportDataContext");
            }
        }

        public bool ShowImportReport
        {
            get { return _showImportReport; }
            set
            {
                _showImportReport = value;
                InvokePropertyChanged("ShowImportReport");
            }
        }

        /// <summary>
        /// The SelectedMonth setter and UpdateDateFilter read this value, so it must already hold
        /// the new index when SelectedMonth is assigned. Only values above 0 count as a chosen
        /// month, and ResetDateFilter parks it at -1.
        /// </summary>
        public int SelectedMonthIndex { get; set; }

        public string SelectedMonth
        {
            get { return _selectedMonth; }
            set
            {
                if (_selectedMonth != value)
                {
                    _selectedMonth = value;
                    // The flag follows whether anything is chosen: month index 3, year index 0 and
                    // no dates make it true. If it was true and nothing is chosen any more, its
                    // setter runs ResetDateFilter nested, which can null SelectedMonth again and
                    // sets both indices to -1 before the lines below run.
                    ConsiderCalendarChecked = SelectedYearIndex > 0 || SelectedMonthIndex > 0 || SelectedDates != null && SelectedDates.Count > 0;

                    // A year index above 0 requires SelectedYear to hold numeric text, or
                    // int.Parse throws. Otherwise the index itself (0 or -1) is passed as the
                    // year.
                    MainContent.SearchCalendarInstance.SetDisplayDate(SelectedMonthIndex, 
                        SelectedYearIndex > 0 ? int.Parse(SelectedYear) : SelectedYearIndex);

                    UpdateDateFilter();
                    InvokePropertyChanged("SelectedMonth");
                }
            }
        }

        /// <summary>
        /// Same rules as SelectedMonthIndex: it must be updated before SelectedYear, a value above
        /// 0 means chosen, and it is -1 after a reset.
        /// </summary>
        public int SelectedYearIndex { get; set; }

        public string SelectedYear
        {
            get { return _selectedYear; }
            set
            {
                if (_selectedYear != value)
                {
                    _selectedYear = value;
                    ConsiderCalendarChecked = SelectedYearIndex > 0 || SelectedMonthIndex > 0 || SelectedDates != null && SelectedDates.Count > 0;

                    // Parses the value just stored. With an index of 0 or less, the raw index goes
                    // to the calendar instead.
                    MainContent.SearchCalendarInstance.SetDisplayDate(SelectedMonthIndex,
                        SelectedYearIndex > 0 ? int.Parse(_selectedYear) : SelectedYearIndex);

                    UpdateDateFilter();
                    InvokePropertyChanged("SelectedYear");
                }
            }
        }

        public SelectedDatesCollection SelectedDates
        {
            get { return _selectedDates; }
            set
            {
                // Any non-null collection turns the calendar flag on, even an empty one, but
                // UpdateDateFilter adds a DateFilter only when the collection has entries. Null
                // leaves the flag as it was.
                _selectedDates = value;

                if (_selectedDates != null)
                {
                    ConsiderCalendarChecked = true;
                }

                UpdateDateFilter();
                InvokePropertyChanged("SelectedDates");
            }
        }

        #endregion

        public MainContentViewModel(EverDocBaseViewModel everDocBaseViewModel)
        {
            // The folder and tag lists exist before the commands are made. Document type items are
            // subscribed before they are added, so every later Checked change reaches
            // UpdateDocumentTypeFilter.
            _everDocBaseViewModel = everDocBaseViewModel;
            InitAbFolderListViewModels();
            InitTagFilter();
            InitCommands();
            InitDocumentTypeFilter();
        }

        private void InitAbFolderListViewModels()
        {
            AbFolderListItemViewModels = new ObservableCollection<AbFolderListItemViewModel>();
            // A source is listed when it is not Disabled and Enabled is 1, or when it is the
            // EverDoc library whatever its state. A source with Enabled 0, for example, is skipped
            // here but still watched below.
            foreach (var dataSource in _everDocBaseViewModel.DataSourceViewModels.Where(x => (x.State != DataSourceState.Disabled && x.Enabled == 1) || x.IsEverDocLibrary == true))
            {
                AbFolderListItemViewModels.Add(new AbFolderListItemViewModel(dataSource));
            }

            _everDocBaseViewModel.DataSourceViewModels.CollectionChanged += OnDataSourceViewModelCollectionChanged;

            // Every source is watched, listed or not, so a later State change can add or remove
            // its item.
            foreach (var dataSourceViewModel in _everDocBaseViewModel.DataSourceViewModels)
            {
                dataSourceViewModel.PropertyChanged += OnDataSourceViewModelChanged;
            }
        }

        private void InitTagFilter()
        {
            ActiveFilterTagViewModels = new ObservableCollection<TagViewModel>();
            // Available starts as a copy holding every tag, and Active starts empty. Changes to
            // the shared tag collection are handed to TagCollectionHelper together with both
            // lists.
            AvailableFilterTagViewModels = new ObservableCollection<TagViewModel>(_everDocBaseViewModel.TagViewModels);

            _everDocBaseViewModel.TagViewModels.CollectionChanged += (s, e) => TagCollectionHelper.TagCollectionChanged(s, e, AvailableFilterTagViewModels, ActiveFilterTagViewModels);
        }

        private void InitCommands()
        {
            // No command gets a predicate, so CanExecute always returns true. Handlers that use
            // the parameter cast it with as.
            DateSelectionCommand = new RelayCommand(DateSelection);
            TriggerVisibilityCommand = new RelayCommand(TriggerVisibility);
            ScrollToDataSourceCommand = new RelayCommand(ScrollToDataSource);
            SetTextFilterCommand = new RelayCommand(SetTextFilter);
            ClearTextFilterCommand = new RelayCommand(ClearTextFilter);
            AddTagFilterCommand = new RelayCommand(AddTagFilter);
            RemoveTagFilterCommand = new RelayCommand(RemoveTagFilter);
            ShowDataSourcesSettingCommand = new RelayCommand(ShowDataSourcesSetting);
            ShowKeywordSettingCommand = new RelayCommand(ShowKeywordSetting);
            RemoveAllFiltersCommand = new RelayCommand(RemoveAllFilters);
        }

        private void InitDocumentTypeFilter()
        {
            DocumentTypeFilterItems = new ObservableCollection<DocumentTypeFilterItem>();
            foreach (var documentType in App.EverdocEnvironment.TextProcessors.SupportedDocumentTypes)
            {
                // Every supported type starts checked, so no DocumentTypeFilter exists until a
                // user unchecks one.
                var item = new DocumentTypeFilterItem(documentType, true);
                item.PropertyChanged += DocumentTypeFilterItemChanged;
                DocumentTypeFilterItems.Add(item);
            }
        }

        private void OnDataSourceViewModelCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if(e.NewItems != null)
                        foreach (DataSourceViewModel newItem in e.NewItems)
                        {
                            // Every source is watched, so one added disabled is listed once enabled.
                            newItem.PropertyChanged += OnDataSourceViewModelChanged;
                            // Unlike the initial fill, only State is tested here, not Enabled or
                            // the library flag.
                            if (newItem.State != DataSourceState.Disabled)
                            {
                                AbFolderListItemViewModels.Add(new AbFolderListItemViewModel(newItem));
                            }
                        }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if(e.OldItems != null)
                        foreach (DataSourceViewModel oldItem in e.OldItems)
                        {
                            oldItem.PropertyChanged -= OnDataSourceViewModelChanged;
                            // Items are matched by Guid and SourceType. If none matches, Remove
                            // receives null and the list stays unchanged.
                            if (oldItem.State != DataSourceState.Disabled)
                            {
                                AbFolderListItemViewModels.Remove(
                                AbFolderListItemViewModels.FirstOrDefault(
                                    x => x.DataSourceViewModel.Guid == oldItem.Guid && x.DataSourceViewModel.SourceType == oldItem.SourceType));
                            }
                        }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset only empties the list; it does not rebuild it from the source
                    // collection.
                    AbFolderListItemViewModels.Clear();
                    break;
                // Replace and Move leave the list as it is.
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnDataSourceViewModelChanged(object sender, PropertyChangedEventArgs e)
        {
            // For a State change, Enabled decides membership: 0 queues a removal, 1 queues an
            // addition when the item is not listed, and other values do nothing. Any other
            // property name is re-raised on the matching folder item.
            if (e.PropertyName.Equals("State"))
            {
                // The first lookup runs on this snapshot, while the changes to the bound collection
                // are queued on the UI dispatcher and look again in it, as other queued changes may
                // have run before them.
                var temp = new List<AbFolderListItemViewModel>(AbFolderListItemViewModels);
                var dataSourceViewModel = sender as DataSourceViewModel;
                if (dataSourceViewModel != null)
                {
                    if (dataSourceViewModel.Enabled == 0)
                    {
                        // The removal is queued with BeginInvoke and looks the item up when it
                        // runs. If no item matches, nothing is removed.
                        Application.Current.Dispatcher.BeginInvoke(
                            new Action(() => AbFolderListItemViewModels.Remove(
                            AbFolderListItemViewModels.FirstOrDefault(x => x.DataSourceViewModel.Guid == dataSourceViewModel.Guid && x.DataSourceViewModel.SourceType == dataSourceViewModel.SourceType))));
                    }
                    else if (dataSourceViewModel.Enabled == 1
                        && temp.FirstOrDefault(x => x.DataSourceViewModel.Guid == dataSourceViewModel.Guid && x.DataSourceViewModel.SourceType == dataSourceViewModel.SourceType) == null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Two State changes with Enabled 1 queued back to back can both pass
                            // the snapshot test, but with this recheck only the first one adds the
                            // item.
                            if (AbFolderListItemViewModels.FirstOrDefault(x => x.DataSourceViewModel.Guid == dataSourceViewModel.Guid && x.DataSourceViewModel.SourceType == dataSourceViewModel.SourceType) == null)
                                AbFolderListItemViewModels.Add(new AbFolderListItemViewModel(dataSourceViewModel));
                        }));
                    }
                }
            }
            else
            {
                var dataSourceViewModel = sender as DataSourceViewModel;

                if (dataSourceViewModel != null)
                {
                    // Matched by Guid only, whereas the State branch also compares SourceType.
                    var found = AbFolderListItemViewModels.FirstOrDefault(x => x.DataSourceViewModel.Guid == dataSourceViewModel.Guid);
                    if (found != null)
                    {
                        found.InvokePropertyChanged(e.PropertyName);
                    }
                }

                // Visible also changes which folders show, so the whole collection property is
                // re-raised.
                if (e.PropertyName.Equals("Visible"))
                    InvokePropertyChanged("AbFolderListItemViewModels");
            }
        }

        private void DocumentTypeFilterItemChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the Checked property rebuilds the document type filter.
            if (e.PropertyName.Equals("Checked"))
            {
                UpdateDocumentTypeFilter();
            }
        }

        /// <summary>
        /// Show the given ImportReport in the View
        /// </summary>
        /// <param name="importReport"></param>
        public void ShowImportReportControl(ImportReport importReport)
        {
            // A null report leaves the current report and its visibility as they are.
            if (importReport != null)
            {
                ImportReportDataContext = new ImportReportViewModel(importReport);
                ShowImportReport = true;
            }
        }

        /// <summary>
        /// Close the ImportReport
        /// </summary>
        public void CloseImportReportControl()
        {
            ImportReportDataContext = null;
            ShowImportReport = false;
        }

        /// <summary>
        /// Scroll to the given folder and toggle its data grid
        /// </summary>
        /// <param name="guid"></param>
        public void ShowDataSourceByGuid(string guid)
        {
            // Guid is compared with Equals against the given string. The first match wins, and no
            // match does nothing.
            var item = AbFolderListItemViewModels.FirstOrDefault(x => x.DataSourceViewModel.Guid.Equals(guid));

            if (item != null)
            {
                ScrollToDataSource(item);
                // ScrollToDataSource has already made a hidden folder visible before its grid is
                // toggled.
                item.ToggleDataGridCommand.Execute(null);
            }
        }

        #region ICommand methods

        private void DateSelection(object obj)
        {
            var selectedDatesCollection = obj as SelectedDatesCollection;
            if (selectedDatesCollection != null)
            {
                // Only a SelectedDatesCollection is accepted. The SelectedDates setter rebuilds
                // the date filters from it.
                SelectedDates = selectedDatesCollection;
                ConsiderCalendarChecked = true;
            }
        }
        
        private void TriggerVisibility(object obj)
        {
            var item = obj as AbFolderListItemViewModel;
            if (item != null)
            {
                // Flips the source's own Visible flag, then re-raises the folder collection.
                item.DataSourceViewModel.Visible = !item.DataSourceViewModel.Visible;
                InvokePropertyChanged("AbFolderListItemViewModels");
            }
        }

        private void ScrollToDataSource(object obj)
        {
            var item = obj as AbFolderListItemViewModel;
            if (item != null)
            {
                // A hidden folder is switched visible before it is scrolled into view.
                if (!item.DataSourceViewModel.Visible)
                {
                    TriggerVisibility(obj);
                }

                VirtualizedItemsControlHelper.VirtualizedScrollIntoView(MainContent.ItemsControlInstance, item);
            }
        }

        private void SetTextFilter(object obj)
        {
            var arg = obj as string;
            // AllFilters is a live view of FilterPipe.Filters, and RemoveFilter changes that
            // collection, so matches are copied with ToArray first; removing while enumerating the
            // live view would throw. The exact-type test does not match subclasses of Textfilter.
            foreach (var item in AllFilters.Where(x => x.GetType() == typeof (Textfilter)).ToArray())
            {
                RemoveFilter(item);
            }

            // A null, empty or non-string parameter only clears the filters. Text is trimmed
            // first, so " report " becomes a Textfilter for "report".
            if (!string.IsNullOrEmpty(arg))
            {
                var filter = new Textfilter(arg.Trim());
                AddFilter(filter);
            }
        }

        private void ClearTextFilter(object obj)
        {
            // When the parameter is the search box, its text is emptied. With any other parameter,
            // only the filters are removed.
            var txt = obj as WatermarkTextBox;
            if (txt != null)
            {
                txt.Text = "";
            }

            foreach (var item in AllFilters.Where(x => x.GetType() == typeof (Textfilter)).ToArray())
            {
                RemoveFilter(item);
            }
        }

        private void AddTagFilter(object obj)
        {
            // The command parameter is ignored. The tag comes from SelectedFilterTagItem, whose
            // setter clears it only after this command has run.
            var tagViewModel = SelectedFilterTagItem;
            if (tagViewModel != null)
            {
                // Turning the no-keywords mode off first removes its NoTagFilter, so it does not
                // stand beside a TagFilter.
                ShowOnlyDocumentsWithoutKeywords = false;
                // Each selected tag gets its own TagFilter and moves from the available list to
                // the active list.
                AddFilter(new TagFilter { FilterParameters = tagViewModel });
                ActiveFilterTagViewModels.Add(tagViewModel);
                AvailableFilterTagViewModels.Remove(tagViewModel);

                InvokePropertyChanged("ActiveFilterTagViewModels");
                InvokePropertyChanged("AvailableFilterTagViewModels");
            }
        }

        public void RemoveTagFilter(object obj)
        {
            var item = obj as TagViewModel;
            if (item != null)
            {
                // Only the first TagFilter whose FilterParameters is this tag, compared with ==,
                // is removed. The tag still moves between the lists even if no such filter is
                // found.
                foreach (var filter in AllFilters.ToArray())
                {
                    if (filter.GetType() == typeof (TagFilter) && filter.FilterParameters == item)
                    {
                        RemoveFilter(filter);
                        break;
                    }
                }

                ActiveFilterTagViewModels.Remove(item);
                AvailableFilterTagViewModels.Add(item);

                InvokePropertyChanged("ActiveFilterTagViewModels");
                InvokePropertyChanged("AvailableFilterTagViewModels");
            }
        }

        private void ShowDataSourcesSetting(object obj)
        {
            // Switches to the settings form with the shared base view model, then opens page index
            // 2 if the form is a SettingContent.
            GlobalFormSwitcher.Instance.SwitchTo<SettingContent>(_everDocBaseViewModel);
            var form = GlobalFormSwitcher.Instance.GetForm<SettingContent>() as SettingContent;
            if (form != null)
            {
                form.ShowSettingsPage(2);
            }
        }

        private void ShowKeywordSetting(object obj)
        {
            // Same as ShowDataSourcesSetting, but opens page index 3.
            GlobalFormSwitcher.Instance.SwitchTo<SettingContent>(_everDocBaseViewModel);
            var form = GlobalFormSwitcher.Instance.GetForm<SettingContent>() as SettingContent;
            if (form != null)
            {
                form.ShowSettingsPage(3);
            }
        }

        private void RemoveAllFilters(object obj)
        {
            // The pipe is emptied directly first, so ResetTagFilter runs without removeFilter.
            // RemoveFilters does not go through RemoveFilter, so the final
            // UpdateViewModelsForFiltering is what refreshes the folders.
            FilterPipe.RemoveFilters();
            ResetTagFilter();
            ResetDateFilter();
            ResetDocumentTypeFilter();
            ClearTextFilter(obj);
            ShowOnlyDocumentsWithoutKeywords = false;
            UpdateViewModelsForFiltering();
        }

        #endregion

        #region Filtering

        public TagViewModel SelectedFilterTagItem
        {
            get { return _selectedFilterTagItem; }
            set
            {
                // Picking a tag applies it at once: the setter executes AddTagFilterCommand, which
                // reads this property, and only then nulls the field. Nulling before Execute would
                // leave AddTagFilter with nothing. No change notification is raised for the
                // cleared value.
                _selectedFilterTagItem = value;

                if (_selectedFilterTagItem != null)
                {
                    AddTagFilterCommand.Execute(_selectedFilterTagItem);
                    _selectedFilterTagItem = null;
                }
                    
            }
        }

        public static FilterPipe<DocumentViewModel> FilterPipe
        {
            get { return _filterPipe; }
            set
            {
                _filterPipe = value;
            }
        }

        /// <summary>
        /// Static, so every MainContentViewModel shares one pipe and its filters. It starts over an
        /// empty document list, and replacing it through the setter changes what AllFilters and
        /// every filter method act on.
        /// </summary>
        private static FilterPipe<DocumentViewModel> _filterPipe = new FilterPipe<DocumentViewModel>(new List<DocumentViewModel>());

        public string SearchText { get; set; }

        public ReadOnlyObservableCollection<IFilter<DocumentViewModel>> AllFilters
        {
            // A new read-only wrapper is made on each get. It wraps the live Filters collection
            // rather than a copy, so it reflects later adds and removes.
            get { return new ReadOnlyObservableCollection<IFilter<DocumentViewModel>>(FilterPipe.Filters); }
        }

        public void RemoveFilter(IFilter<DocumentViewModel> filter)
        {
            // Each single add or remove refreshes all listed folders. UpdateDateFilter replacing a
            // month filter and a year filter, for example, refreshes four times.
            FilterPipe.RemoveFilter(filter);
            UpdateViewModelsForFiltering();
        }

        public void AddFilter(IFilter<DocumentViewModel> filter)
        {
            FilterPipe.AddFilter(filter);
            UpdateViewModelsForFiltering();
        }

        private void UpdateDateFilter()
        {
            // Rebuilds the date filters from scratch. Every DateFilter, MonthFilter and YearFilter
            // goes, then one of each is added for every part chosen while the flag is on. Two
            // selected dates, month index 5 and year index 0, for example, give a DateFilter and a
            // MonthFilter.
            foreach (var item in AllFilters.ToArray())
            {
                if (item.GetType() == typeof(DateFilter) || item.GetType() == typeof(MonthFilter) || item.GetType() == typeof(YearFilter))
                {
                    RemoveFilter(item);
                }
            }

            // With the flag off, the method only removes, which is how clearing the flag drops
            // date filtering.
            if (ConsiderCalendarChecked)
            {
                if (SelectedDates != null && SelectedDates.Count > 0)
                {
                    AddFilter(new DateFilter
                    {
                        FilterParameters = SelectedDates
                    });
                }

                if (SelectedMonthIndex > 0)
                {
                    AddFilter(new MonthFilter
                    {
                        FilterParameters = SelectedMonthIndex
                    });
                }

                if (SelectedYearIndex > 0)
                {
                    // Convert.ToInt32 is reached only for a year index above 0, so SelectedYear
                    // must then hold numeric text.
                    AddFilter(new YearFilter
                    {
                        FilterParameters = Convert.ToInt32(SelectedYear)
                    });
                }
            }
        }

        private void UpdateDocumentTypeFilter()
        {
            foreach (var item in AllFilters.ToArray())
            {
                if (item.GetType() == typeof(DocumentTypeFilter))
                {
                    RemoveFilter(item);
                }
            }

            // The filter carries the unchecked types. With three types and one of them unchecked,
            // its list holds that one type; with all checked, no filter is added.
            if (DocumentTypeFilterItems.Any(x => !x.Checked))
            {
                // ToList below materialises this deferred query, so the filter keeps a fixed list
                // instead of re-reading the checkbox state.
                var documentTypes = DocumentTypeFilterItems.Where(x => !x.Checked).Select(x => x.DocumentType);
                AddFilter(new DocumentTypeFilter
                {
                    FilterParameters = documentTypes.ToList()
                });
            }
        }

        private void ResetTagFilter(bool removeFilter = false)
        {
            // Every active tag goes back to the available list. The active list is cleared only
            // after the loop because it is being enumerated here.
            foreach (var item in ActiveFilterTagViewModels)
            {
                AvailableFilterTagViewModels.Add(item);

                if (removeFilter)
                {
                    // FirstOrDefault finishes before RemoveFilter changes the filters, so no
                    // snapshot is needed here.
                    var filter = AllFilters.FirstOrDefault(x => x.GetType() == typeof(TagFilter) && x.FilterParameters == item);
                    if (filter != null)
                        RemoveFilter(filter);
                }
            }

            ActiveFilterTagViewModels.Clear();

            InvokePropertyChanged("ActiveFilterTagViewModels");
            InvokePropertyChanged("AvailableFilterTagViewModels");
        }

        private void RemoveNoTagFilter()
        {
            // Only the first NoTagFilter found is removed.
            var filter = FilterPipe.Filters.FirstOrDefault(x => x.GetType() == typeof(NoTagFilter));
            if (filter != null)
            {
                RemoveFilter(filter);
            }
        }

        private void ResetDateFilter()
        {
            SelectedDates = null;
            // Each index is set to -1 before its name is nulled. The name setters read the
            // indices, and a year index still above 0 would make the SelectedYear setter call
            // int.Parse on null. The name setters run only when the value changes, so the calendar
            // display is also reset explicitly below.
            SelectedMonthIndex = -1;
            SelectedMonth = null;
            SelectedYearIndex = -1;
            SelectedYear = null;
            MainContent.SearchCalendarInstance.SetDisplayDate(-1, -1);
            // Ends with the flag off. If the setters above already turned it off, this assignment
            // does nothing.
            ConsiderCalendarChecked = false;

            InvokePropertyChanged("DateSelectionCommand");
        }

        private void ResetDocumentTypeFilter()
        {
            foreach (var item in DocumentTypeFilterItems)
            {
                // Rechecks every type, so no document type stays excluded.
                item.Checked = true;
            }

            InvokePropertyChanged("DocumentTypeFilterItems");
        }

        #endregion

        public void UpdateViewModelsForFiltering()
        {
            // Asks each listed folder's data source to recompute its filtered files, then
            // re-raises the folder collection. Sources without an item in the list are not
            // refreshed.
            foreach (var folder in AbFolderListItemViewModels)
            {
                folder.DataSourceViewModel.SetFilteredFiles();
            }

            InvokePropertyChanged("AbFolderListItemViewModels");
        }
    }
}
