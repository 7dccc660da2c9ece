/*
 * Turns calendar choices in the search sidebar into date, month and year filters on the main
 * content view model. Each selection setter stores its value, updates ConsiderCalendarChecked and
 * calls UpdateDateFilter, which removes every existing DateFilter, MonthFilter and YearFilter and
 * adds fresh ones from the current selection. Unchecking ConsiderCalendarChecked, or a
 * ResetDateFilter message from the hub, clears all selections. The month and year lists both start
 * with a translated reset entry at index 0, so only indexes above 0 count as a real choice.
 */
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EverDoc.Model.FilterPipe.Implementations;
using EverDoc.Model.Messages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EverDoc.ViewModel.ViewModels
{
    public sealed class SearchCalendarViewModel : EverDocBaseViewModel
    {
        private readonly ILanguage _language;
        private readonly MainContentViewModel _mainContentViewModel;
        
        private bool _considerCalendarChecked;
        /// <summary>
        /// Only a change from true to false triggers ResetDateFilter; the reset sets this to false
        /// again, which then equals the stored value and does nothing, so it does not recurse.
        /// </summary>
        public bool ConsiderCalendarChecked 
        { 
            get => _considerCalendarChecked;
            set
            {
                if (_considerCalendarChecked != value)
                {
                    _considerCalendarChecked = value;

                    if (!_considerCalendarChecked)
                        ResetDateFilter();

                    InvokePropertyChanged(nameof(ConsiderCalendarChecked));
                }
            }
        }

        private string _selectedMonth;
        public string SelectedMonth 
        { 
            get => _selectedMonth;
            set
            {
                if (_selectedMonth != value)
                {
                    _selectedMonth = value;

                    // Reads the index properties, not the strings, so the index must already be
                    // updated; picking the reset entry (index 0) with nothing else chosen makes
                    // this false, which clears all selections.
                    ConsiderCalendarChecked = SelectedYearIndex > 0 || SelectedMonthIndex > 0 || SelectedDateFrom.HasValue || SelectedDateTo.HasValue;
                    UpdateDateFilter();
                    InvokePropertyChanged(nameof(SelectedMonth));
                }
            }
        }
        public int SelectedMonthIndex { get; set; }
        public ObservableCollection<string> MonthList { get; set; } = new ObservableCollection<string>();

        private string _selectedYear;
        public string SelectedYear 
        {
            get => _selectedYear;
            set
            {
                if (_selectedYear != value)
                {
                    _selectedYear = value;

                    ConsiderCalendarChecked = SelectedYearIndex > 0 || SelectedMonthIndex > 0 || SelectedDateFrom.HasValue || SelectedDateTo.HasValue;
                    UpdateDateFilter();
                    InvokePropertyChanged(nameof(SelectedYear));
                }
            }
        }
        public int SelectedYearIndex { get; set; }
        public ObservableCollection<string> YearList { get; set; } = new ObservableCollection<string>();

        private DateTime? _selectedDateFrom;
        public DateTime? SelectedDateFrom
        {
            get => _selectedDateFrom;
            set
            {
                // No equality check, so assigning the same date still rebuilds the filters;
                // clearing a date does not uncheck the calendar even when nothing else is
                // selected.
                _selectedDateFrom = value;

                if (_selectedDateFrom.HasValue)
                    ConsiderCalendarChecked = true;

                UpdateDateFilter();
                InvokePropertyChanged(nameof(SelectedDateFrom));
            }
        }

        private DateTime? _selectedDateTo;
        public DateTime? SelectedDateTo
        {
            get => _selectedDateTo;
            set
            {
                _selectedDateTo = value;

                if (_selectedDateTo.HasValue)
                    ConsiderCalendarChecked = true;

                UpdateDateFilter();
                InvokePropertyChanged(nameof(SelectedDateTo));
            }
        }

        public SearchCalendarViewModel(IAbLog log, IMessageHub messageHub, ILanguage language, MainContentViewModel mainContentViewModel) : base(log, messageHub)
        {
            _mainContentViewModel = mainContentViewModel;
            _language = language;

            _language.LanguageChanged += LanguageChanged;

            BuildMonthList();
            BuildYearList();
        }

        /// <summary>
        /// Runs from the base constructor, before _language and _mainContentViewModel are assigned;
        /// the handler needs them only later, when a message arrives.
        /// </summary>
        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();

            _messageHub.Subscribe<ResetDateFilter>(_ => ResetDateFilter());
        }

        private void LanguageChanged(AbLanguage.Model.LanguageMeta newLanguage)
        {
            BuildMonthList();
        }

        private void BuildMonthList()
        {
            MonthList.Clear();
            MonthList.Add(_language.GetTranslation("EverDoc.MainSidebar.Reset"));

            // MonthNames holds 13 entries, the last empty for twelve-month calendars, so blank
            // names are skipped; January lands at index 1, and that index goes to MonthFilter
            // unchanged.
            foreach (var item in _language.SelectedLanguage.CultureInfo.DateTimeFormat.MonthNames.Where(x => !string.IsNullOrWhiteSpace(x)))
            {
                MonthList.Add(item);
            }
        }

        private void BuildYearList()
        {
            YearList.Clear();
            YearList.Add(_language.GetTranslation("EverDoc.MainSidebar.Reset"));

            // Years run from the current year down to 1981, newest first, so index 1 is the
            // current year.
            for (var i = DateTime.Now.Year; i > 1980; i--)
            {
                YearList.Add(i.ToString());
            }
        }

        private void ResetDateFilter()
        {
            SelectedDateFrom = null;
            SelectedDateTo = null;
            // Each index goes to -1 before its string is nulled, so the string setter's
            // recomputation already sees no selection and keeps the calendar unchecked.
            SelectedMonthIndex = -1;
            SelectedMonth = null;
            SelectedYearIndex = -1;
            SelectedYear = null;
            ConsiderCalendarChecked = false;

            InvokePropertyChanged("DatePickerDialogCommand");
        }

        private void UpdateDateFilter()
        {
            _log?.Info("Updating date filter...");

            // Iterates a snapshot so removing filters cannot disturb the enumeration.
            foreach (var filter in _mainContentViewModel.AllFilters.ToArray())
            {
                // GetType equality matches these three types exactly, not types derived from them.
                if (filter.GetType() == typeof(DateFilter) || filter.GetType() == typeof(MonthFilter) || filter.GetType() == typeof(YearFilter))
                    _mainContentViewModel.RemoveFilter(filter);
            }

            if (ConsiderCalendarChecked)
            {
                // One DateFilter carries both bounds; either may be null for an open-ended range.
                if (SelectedDateFrom != null || SelectedDateTo != null)
                {
                    _mainContentViewModel.AddFilter(new DateFilter()
                    {
                        FilterParameters = new List<DateTime?>()
                        {
                            SelectedDateFrom,
                            SelectedDateTo
                        }
                    });
                }

                if (SelectedMonthIndex > 0)
                {
                    _mainContentViewModel.AddFilter(new MonthFilter()
                    {
                        FilterParameters = SelectedMonthIndex
                    });
                }

                if (SelectedYearIndex > 0)
                {
                    _mainContentViewModel.AddFilter(new YearFilter()
                    {
                        FilterParameters = Convert.ToInt32(SelectedYear)
                    });
                }
            }

            _log?.Info("Done updating date filter.");
        }
    }
}
