using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using AbSettings;
using Everdoc.C;
using UserControl = System.Windows.Controls.UserControl;

namespace Everdoc.Controls.Filter
{
    /// <summary>
    /// Interaktionslogik für SearchCalendar.xaml
    /// </summary>
    public partial class SearchCalendar : UserControl
    {
        private bool _contentVisible;

        private ObservableCollection<string> _monthList;

        private List<string> _yearList;

        public SearchCalendar()
        {
            InitializeComponent();
            _contentVisible = true;

            AbSettings.G.CurrentLanguageChanged += delegate
                {
                    BuildMonthList();
                };
        }

        /// <summary>
        /// Releases mouse capture that a CalendarItem keeps after a click; otherwise the next click
        /// elsewhere is swallowed by the calendar.
        /// </summary>
        private void Calendar1_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnPreviewMouseUp(e);

            if (Mouse.Captured is CalendarItem) {
                Mouse.Capture(null);
            }
        }

        /// <summary>
        /// A month or year of zero or less falls back to today's value; the day is always 1, so
        /// month must be 1 to 12.
        /// </summary>
        public void SetDisplayDate(int month, int year)
        {
            DateTime date;

            if (month <= 0 || year <= 0) {
                if (month <= 0 && year <= 0) {
                    date = DateTime.Now;
                } else if (month <= 0) {
                    date = new DateTime(year, DateTime.Now.Month, 1);
                } else {
                    date = new DateTime(DateTime.Now.Year, month, 1);
                }
            } else {
                date = new DateTime(year, month, 1);
            }

            Calendar1.DisplayDate = date;
        }

        private void TriggerContent(object sender, MouseButtonEventArgs e)
        {
            if (_contentVisible) {
                Arrow.RenderTransform = new RotateTransform(-90, Arrow.ActualWidth / 2, Arrow.ActualHeight / 2);
                Content.Height = 0;
                _contentVisible = false;
            } else {
                Arrow.RenderTransform = new RotateTransform(0, Arrow.ActualWidth / 2, Arrow.ActualHeight / 2);
                Content.Height = Double.NaN;
                _contentVisible = true;
            }
        }

        public ObservableCollection<string> MonthList
        {
            get
            {
                if (_monthList == null)
                    BuildMonthList();
                return _monthList;
            }
        }

        private void BuildMonthList()
        {

            if (_monthList == null)
                _monthList = new ObservableCollection<string>();
            else
                _monthList.Clear();

            // Entry 0 is always the reset item; CheckForResetEntrySelected depends on this
            // position.
            _monthList.Add(L.EverDoc_MainSidebar_Reset);

            // build monthname-list from current language culture
            foreach (var monthname in
                new CultureInfo(AbSettings.G.Language.LanguageCultureName).DateTimeFormat.MonthNames.
                    Where(x => !String.IsNullOrWhiteSpace(x)))
                _monthList.Add(monthname);
        }

        public List<string> YearList
        {
            get
            {
                if (_yearList == null) {
                    _yearList = new List<string>();

                    _yearList.Add(L.EverDoc_MainSidebar_Reset);

                    // Newest year first, down to 1981, after the reset entry.
                    for (var i = DateTime.Now.Year; i > 1980; i--)
                        _yearList.Add("" + i);
                }

                return _yearList;
            }
        }

        private void CheckForResetEntrySelected(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;

            if (comboBox != null) {
                // Choosing the reset entry at index 0 clears the selection instead of keeping it.
                if (e.AddedItems.Count > 0 && e.AddedItems[0].Equals(comboBox.Items[0])) {
                    comboBox.SelectedIndex = -1;
                    comboBox.SelectedItem = null;
                }
            }
        }

        private void Calendar1_OnDisplayModeChanged(object sender, CalendarModeChangedEventArgs e)
        {
            // Locks the calendar to month view, blocking year and decade views.
            if (Calendar1.DisplayMode != CalendarMode.Month) {
                Calendar1.DisplayMode = CalendarMode.Month;
            }
        }
    }
}
