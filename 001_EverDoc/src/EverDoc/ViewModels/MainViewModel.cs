/*
 * Main-screen view model that turns search text, calendar dates and checked tag controls into
 * document filters, and switches views for the main and settings screens. Instance lazily creates
 * one shared object, and constructing it registers the object with GlobalFormSwitcher as its
 * context. DateSelectionCommand stores the picked dates and turns on ConsiderCalendar.
 * FilterNowCommand then reads these properties, rebuilds every filter in EverdocEnvironment and
 * refreshes its sources.
 */
#region

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AB.Settings.Child.SettingsLib;
using AB.Settings.Child.SettingsLib.Model;
using AbGui;
using Everdoc.Controls.Content;
using Everdoc.Controls.Sidebar;
using Everdoc.Controls.Sidebar.Filter;
using Everdoc.Models;
using Everdoc.Utils;
using Everdoc.Utils.Environment;
using Everdoc.Utils.FilterPipe;
using Everdoc.Utils.FilterPipe.Implementations;
using Everdoc.Utils.Images;
using Everdoc.ViewModels.Commands;

#endregion

namespace Everdoc.ViewModels
{
    internal class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Lock held while Instance checks and creates the shared object, so concurrent first calls
        /// construct it once.
        /// </summary>
        private static readonly object SyncLock = new object();
        private static MainViewModel _instance;

        private ICommand _backToMainMenuCommand;
        private ICommand _dateSelectionCommand;
        private ICommand _filterNowCommand;
        private string _imagePath;
        private string _searchText;
        private SelectedDatesCollection _selectedDates;
        private bool _considerCalendar;
        private ICommand _goToSettingsViewCommand;

        public MainViewModel()
        {
            // Each construction, including the one made by Instance, hands this object to the form
            // switcher as its context.
            GlobalFormSwitcher.Instance.SetContext(this);
        }

        public static MainViewModel Instance
        {
            get
            {
                lock (SyncLock) return (_instance ?? (_instance = new MainViewModel()));
            }
        }

        public ICommand BackToMainMenuCommand
        {
            // Commands are created on first access and cached, so every binding gets the same
            // command object.
            get { return (_backToMainMenuCommand ?? (_backToMainMenuCommand = new RelayCommand(BackToMainMenu))); }
        }

        public ICommand GoToSettingsViewCommand
        {
            get
            {
                return _goToSettingsViewCommand ?? 
                       (_goToSettingsViewCommand = new RelayCommand(o =>
                           {
                               // The sidebar and the content area are switched separately, both
                               // bound to the shared SettingsViewModel.
                               GlobalFormSwitcher.Instance.SwitchTo<daSettingsSidebar>(SettingsViewModel.Instance);
                               GlobalFormSwitcher.Instance.SwitchTo<daSettingsGeneralContent>(SettingsViewModel.Instance);
                           }));
            }
        }

        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                if (_imagePath != value) {
                    _imagePath = value;
                    InvokePropertyChanged("ImagePath");
                }
            }
        }

        public ICommand FilterNowCommand
        {
            get
            {
                return _filterNowCommand ??
                       (_filterNowCommand = new RelayCommand(param =>
                           {
                               // Alle alten Filter entfernen 
                               IEnumerable<IFilter<Document>> all = EverdocEnvironment.Instance.AllFilters.ToArray();
                               // The filter list was copied to an array first, so this loop does
                               // not enumerate the collection it is changing.
                               foreach (IFilter<Document> iFilter in all) {
                                   EverdocEnvironment.Instance.RemoveFilter(iFilter);
                               }

                               // Neue Filter hinzufügen
                               if (!string.IsNullOrEmpty(SearchText)) {
                                   // Null or empty search text adds no title filter.
                                   EverdocEnvironment.Instance.AddFilter(new Titlefilter(){FilterParameters = SearchText});
                               }

                               // A date filter needs all three conditions. For example, with
                               // ConsiderCalendar true but an empty collection, no date filter is
                               // added.
                               if (ConsiderCalendar && SelectedDates != null && SelectedDates.Count > 0) {
                                   EverdocEnvironment.Instance.AddFilter(new DateFilter(){FilterParameters = SelectedDates});
                               }

                               //FilterHelpers auswerten
                               foreach (TagFilterControl c in EverdocEnvironment.Instance.FilterHelpers.TagFilterControls) {
                                   // One TagFilter is added per checked control, so three checked
                                   // tags give three filters.
                                   if(c.Checked)  
                                       EverdocEnvironment.Instance.AddFilter(new TagFilter(){FilterParameters = c});
                               }

                               // filtern
                               EverdocEnvironment.Instance.RefreshSources();
                           }));
            }
        }

        public ICommand DateSelectionCommand
        {
            get
            {
                return _dateSelectionCommand ??
                       (_dateSelectionCommand = new RelayCommand(o =>
                           {
                               // A parameter that is not a SelectedDatesCollection, including
                               // null, leaves all state unchanged.
                               var coll = o as SelectedDatesCollection;

                               if (coll != null) {
                                   // Sets the field directly, so no change notification is raised
                                   // for SelectedDates.
                                   _selectedDates = coll;
                                   // Once set, ConsiderCalendar stays true until changed
                                   // elsewhere, so later filter runs keep applying the dates.
                                   ConsiderCalendar = true;
                               }
                           }));
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText != value) {
                    _searchText = value;
                    InvokePropertyChanged("SearchText");
                }
            }
        }

        public bool ConsiderCalendar
        {
            get { return _considerCalendar; }
            set
            {
                if (_considerCalendar != value) {
                    _considerCalendar = value;
                    InvokePropertyChanged("ConsiderCalendar");
                }
            }
        }

        /// <summary>
        /// Read-only, because only DateSelectionCommand assigns the backing field.
        /// </summary>
        public SelectedDatesCollection SelectedDates
        {
            get { return _selectedDates; }
        }

        private void BackToMainMenu(object parameter)
        {
            // Switches to the main content with null as the context argument.
            GlobalFormSwitcher.Instance.SwitchTo<daMainContent>(null);
        }
    }
}
