/*
 * Code-behind for a collapsible date filter. It follows the SearchCalendarViewModel in its
 * DataContext, moves Calendar1 to the month and year chosen there, and clears the picked dates
 * when ConsiderCalendarChecked turns false. The earliest and latest picked dates go back to the
 * model as SelectedDateFrom and SelectedDateTo. The calendar is kept in month view, and a combo
 * box whose first entry is picked is reset to no selection.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using EverDoc.ViewModel.ViewModels;
using UserControl = System.Windows.Controls.UserControl;

namespace EverDoc.View.Controls.Filter
{
    /// <summary>
    /// Interaktionslogik für SearchCalendar.xaml
    /// </summary>
    public partial class SearchCalendar : UserControl
    {
        private bool _contentVisible;

        /// <summary>
        /// The month and year lists and the date range are the SearchCalendarViewModel's; this
        /// view shows the chosen month in the calendar and hands the picked range to the model.
        /// </summary>
        public SearchCalendar()
        {
            InitializeComponent();
            _contentVisible = true;

            // Moving the handler from the old model to the new one keeps a single subscription, on
            // the current model only.
            DataContextChanged += (sender, args) =>
            {
                if (args.OldValue is SearchCalendarViewModel oldViewModel)
                    oldViewModel.PropertyChanged -= ViewModelOnPropertyChanged;
                if (args.NewValue is SearchCalendarViewModel newViewModel)
                    newViewModel.PropertyChanged += ViewModelOnPropertyChanged;
            };
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var viewModel = (SearchCalendarViewModel)sender;
            if (e.PropertyName == nameof(SearchCalendarViewModel.SelectedMonth) || e.PropertyName == nameof(SearchCalendarViewModel.SelectedYear))
            {
                // A year index above 0 is parsed from the year text; 0 or -1 passes through as no
                // year. The month index is used directly as the month number.
                SetDisplayDate(viewModel.SelectedMonthIndex, viewModel.SelectedYearIndex > 0 ? int.Parse(viewModel.SelectedYear) : viewModel.SelectedYearIndex);
            }
            else if (e.PropertyName == nameof(SearchCalendarViewModel.ConsiderCalendarChecked) && !viewModel.ConsiderCalendarChecked)
            {
                // The date filter was reset: the picked range goes too.
                Calendar1.SelectedDates.Clear();
            }
        }

        private void Calendar1_OnSelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // Min and Max give the range whatever order the dates were picked in; an empty
            // selection leaves the model's dates unchanged.
            if (DataContext is SearchCalendarViewModel viewModel && Calendar1.SelectedDates.Count > 0)
            {
                viewModel.SelectedDateFrom = Calendar1.SelectedDates.Min();
                viewModel.SelectedDateTo = Calendar1.SelectedDates.Max();
            }
        }

        private void Calendar1_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The event first reaches this control's own mouse-up handler.
            OnPreviewMouseUp(e);

            // Releasing capture left on a CalendarItem lets the next click elsewhere reach its
            // target at once.
            if (Mouse.Captured is CalendarItem) {
                Mouse.Capture(null);
            }
        }

        public void SetDisplayDate(int month, int year)
        {
            DateTime date;

            // Zero or less means not chosen and falls back to the current date: month -1 with year
            // 0 shows today, month 3 with year 0 shows March of this year, and month 0 with a year
            // shows this month in that year.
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

        private void CheckForResetEntrySelected(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;

            if (comboBox != null) {
                // Picking the first entry, or any entry equal to it, clears the selection. That
                // clear raises SelectionChanged again with nothing added, which this check
                // ignores.
                if (e.AddedItems.Count > 0 && e.AddedItems[0].Equals(comboBox.Items[0])) {
                    comboBox.SelectedIndex = -1;
                    comboBox.SelectedItem = null;
                }
            }
        }

        private void Calendar1_OnDisplayModeChanged(object sender, CalendarModeChangedEventArgs e)
        {
            // Year and decade views are undone at once, so the calendar always shows days.
            if (Calendar1.DisplayMode != CalendarMode.Month) {
                Calendar1.DisplayMode = CalendarMode.Month;
            }
        }
    }
}
