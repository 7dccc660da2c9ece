/*
 * Shows one folder's documents in a DataGrid that can grow to the height of the main items control
 * and shrink back, keeps that grid sorted, and routes mouse-wheel scrolling between the grid and
 * the outer list. Binding an AbFolderListItemViewModel subscribes to its data source's files,
 * property changes and toggle event, and rebinding unsubscribes the old one and clears its sort.
 * Column clicks go through DataGrid_Sorting, which applies the order and stores it per data source
 * Guid in SortInformationService; SortDataGrid reads it back when a folder is bound or its
 * filtered files change. IsExpanded holds the shared state that decides the wheel routing, the
 * resize handling and which way ToggleDataGrid goes.
 */
using AbDefault;
using AbLog.Commons.Interfaces;
using Autofac;
using EverDoc.Helpers;
using EverDoc.Model;
using EverDoc.Services;
using EverDoc.ViewModel.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using EverDoc.View.Views;

namespace EverDoc.View.Controls.AbControls
{
    /// <summary>
    /// Interaction logic for AbFolderListItem.xaml
    /// </summary>
    public partial class AbFolderListItem : UserControl
    {
        /// <summary>
        /// Container heights in device-independent units; the code compares against them with a
        /// tolerance of 1 rather than exact equality.
        /// </summary>
        public static readonly double CollapsedFolderListItemWith3ItemsOrLessDefaultHeight = 210;
        public static readonly double CollapsedFolderListItemDefaultHeight = 210;
        public static readonly double CollapsedEmptyFolderListItemDefaultHeight = 80;

        /// <summary>
        /// Changed only by ToggleDataGrid in this control; setting it from outside starts no
        /// animation.
        /// </summary>
        public bool IsExpanded { get; set; }

        private readonly IAbLog _log;

        /// <summary>
        /// The container's ActualHeight saved just before expanding, so that collapsing animates
        /// back to it.
        /// </summary>
        private double _oldDataGridHeight;

        public AbFolderListItem()
        {
            EverDoc.Helpers.LanguageHelper.BindToCurrentCultureInfo(this);
            this._log = AbstractApplication.Log;
            InitializeComponent();
            this.MouseWheel += OnMouseWheel;
            // While collapsed, the grid must not scroll itself: the wheel event is marked handled
            // and a copy is raised on the grid's parent so the outer list scrolls instead.
            DataGrid.PreviewMouseWheel += (sender, e) =>
            {
                if (!e.Handled && !IsExpanded)
                {
                    e.Handled = true;
                    var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    eventArg.RoutedEvent = MouseWheelEvent;
                    eventArg.Source = sender;
                    if (((Control)sender).Parent is UIElement parent)
                    {
                        parent.RaiseEvent(eventArg);
                    }
                }
            };
            
            // The items control can still be null at construction; OnLoaded subscribes again once
            // the item is in the tree.
            if (MainView.ItemsControlInstance != null)
            {
                MainView.ItemsControlInstance.SizeChanged += ContentWindowSizeChanged;
            }
            DataContextChanged += OnDataContextChanged;
            // The list outlives its items, so the resize handler is removed while the item is
            // unloaded and added again when it is loaded.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing first keeps the constructor's subscription from being doubled.
            OnUnloaded(sender, e);
            if (MainView.ItemsControlInstance != null)
            {
                MainView.ItemsControlInstance.SizeChanged += ContentWindowSizeChanged;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (MainView.ItemsControlInstance != null)
            {
                MainView.ItemsControlInstance.SizeChanged -= ContentWindowSizeChanged;
            }
        }

        private static void StartAnimation(UIElement element, DependencyProperty dependencyProperty, double toValue,
            int milliSeconds, EventHandler completedCallback = null)
        {
            // Only To is set, so the animation starts from the property's current animated value,
            // and a new animation on the same property replaces one still running.
            DoubleAnimation animation = new DoubleAnimation { Duration = new Duration(new TimeSpan(0, 0, 0, 0, milliSeconds)), To = toValue };

            if (completedCallback != null)
            {
                animation.Completed += completedCallback;
            }

            element.BeginAnimation(dependencyProperty, animation);
        }

        private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled suppresses the DataGrid's built-in sort, so this method
            // does all sorting itself; a Shift-click therefore changes nothing.
            e.Handled = true;

            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                return;
            
            ListSortDirection direction = ListSortDirection.Ascending;
            var sortPath = e.Column.SortMemberPath;

            // No arrow yet gives Ascending, Ascending becomes Descending, and Descending becomes
            // Ascending.
            if (e.Column.SortDirection is ListSortDirection sortDirection)
            {
                direction = sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            }
            
            ApplySortingInformation(sortPath, direction);
            
            // Assumes the DataContext is an AbFolderListItemViewModel; the chosen order is saved
            // under its data source's Guid so SortDataGrid can restore it later.
            var dataSourceGuid = ((AbFolderListItemViewModel)DataContext).DataSourceViewModel.Guid;

            App.DiContainer.Resolve<SortInformationService>().UpdateSorting(new SortInformation
            {
                DataSourceGuid = dataSourceGuid,
                Direction = direction,
                SortMemberPath = sortPath
            });
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is AbFolderListItemViewModel oldValue)
            {
                DataGrid.Sorting -= DataGrid_Sorting;
                // Unsubscribing from the old view model keeps a reused control from reacting to a
                // folder it no longer shows.
                oldValue.DataSourceViewModel.Files.CollectionChanged -= FilesOnCollectionChanged;
                oldValue.DataSourceViewModel.PropertyChanged -= OnDataSourceViewModelPropertyChanged;
                oldValue.ToggleControlTriggered -= ToggleDataGridTriggered;
                // The previous folder's order is dropped, so SortDataGrid applies the one saved
                // for the new folder.
                DataGrid.Items.SortDescriptions.Clear();
                foreach (var column in DataGrid.Columns)
                {
                    column.SortDirection = null;
                }
            }

            if (e.NewValue is AbFolderListItemViewModel newValue)
            {
                // Sorting runs before the Sorting handler is attached.
                SortDataGrid(newValue.DataSourceViewModel);
                DataGrid.Sorting += DataGrid_Sorting;
                newValue.DataSourceViewModel.Files.CollectionChanged += FilesOnCollectionChanged;
                newValue.DataSourceViewModel.PropertyChanged += OnDataSourceViewModelPropertyChanged;
                newValue.ToggleControlTriggered += ToggleDataGridTriggered;
            }
        }

        private void SortDataGrid(DataSourceViewModel dataSourceViewModel)
        {
            ViewerHelper.ExecuteOnGuiThread(() =>
            {
                //We don't want to sort the datagrid on filtering, if we already sorted once and the user has not loaded another folder
                //This way we can continue with the sorting, even with the filtered documents.
                if (DataGrid.Items.SortDescriptions.Count > 0)
                {
                    DataGrid.Items.Refresh();
                    return;
                }

                // With no stored sort for this Guid the grid is left in its source order.
                var sortInformationService = App.DiContainer.Resolve<SortInformationService>();
                var sortInfo = sortInformationService.GetSortingForDataSource(dataSourceViewModel.Guid);
                if (sortInfo != null)
                {
                    ApplySortingInformation(sortInfo.SortMemberPath, sortInfo.Direction);
                }
            });
        }

        private void ApplySortingInformation(string sortMemberPath, ListSortDirection direction)
        {
            // The primary key comes first; Name is added as a tie-breaker in the same direction,
            // so sorting by a date, for example, orders equal dates by name.
            DataGrid.Items.SortDescriptions.Clear();
            DataGrid.Items.SortDescriptions.Add(new SortDescription(sortMemberPath, direction));
            
            //sorting by name as second element of default sorting
            if (sortMemberPath != "Name")
            {
                DataGrid.Items.SortDescriptions.Add(
                    new SortDescription("Name", direction));
            }
            
            // Every column arrow is reset so only the sorted column shows one.
            foreach (var column in DataGrid.Columns)
            {
                column.SortDirection = null;
            }

            // First throws if no column has this SortMemberPath, so the path must match a column.
            DataGrid.Columns.First(x => x.SortMemberPath.Equals(sortMemberPath)).SortDirection = direction;
            DataGrid.Items.Refresh();
        }

        private void OnDataSourceViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of FilteredFiles triggers a re-sort; other property changes are
            // ignored.
            if (e.PropertyName.Equals(nameof(DataSourceViewModel.FilteredFiles)))
            {
                var dataSourceViewModel = sender as DataSourceViewModel;
                SortDataGrid(dataSourceViewModel);
            }
        }

        private void FilesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Adjusts the collapsed height to the file count: empty at about 210 drops to 80,
            // non-empty at about 80 rises to 210.
            if (sender is ObservableCollection<DocumentViewModel> filteredFiles)
            {
                if (filteredFiles.Count == 0 && Math.Abs(DataGridContainer.Height - CollapsedFolderListItemDefaultHeight) < 1)
                {
                    DataGridContainer.Height = CollapsedEmptyFolderListItemDefaultHeight;
                }
                else if (filteredFiles.Count >= 1)
                {
                    if (Math.Abs(DataGridContainer.Height - CollapsedEmptyFolderListItemDefaultHeight) < 1)
                    {
                        DataGridContainer.Height = CollapsedFolderListItemDefaultHeight;
                    }

                    // Below the toggle threshold the container is capped at 210 and an expanded
                    // grid is collapsed, since the toggle button is not meant to be shown then.
                    if (filteredFiles.Count < AbFolderListItemViewModel.MinimumDocumentCountForToggleButton)
                    {
                        if (DataGridContainer.Height - CollapsedFolderListItemWith3ItemsOrLessDefaultHeight > 1) 
                        {
                            DataGridContainer.Height = CollapsedFolderListItemWith3ItemsOrLessDefaultHeight;
                        }
                        if (IsExpanded)
                        {
                            ToggleDataGrid();
                        }
                    }
                    else if (DataGridContainer.Height - CollapsedFolderListItemDefaultHeight < 1)
                    {
                        DataGridContainer.Height = CollapsedFolderListItemDefaultHeight;
                    }
                }
            }
        }

        private void ToggleDataGridTriggered(object sender, EventArgs e)
        {
            ToggleDataGrid();
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (IsExpanded)
            {
                e.Handled = true;
            }
        }

        private void ContentWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // While expanded the grid tracks the items control, so a resized window re-animates it
            // to the new height.
            if (IsExpanded)
            {
                SetControlHeight(e.NewSize.Height);
            }
        }

        public void ToggleDataGrid()
        {
            // The expanded height is the full visible height of the items control.
            var height = MainView.ItemsControlInstance.ActualHeight;

            if (IsExpanded)
            {
                StartAnimation(DataGridContainer, HeightProperty, _oldDataGridHeight, 500);
                DataGrid.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                MainView.ShowVerticalScrollbar(true);
                ExpandLinkTitle.Text = AbstractApplication.Language.GetTranslation("EverDoc.Main.Content.ExpandFolder");
                IsExpanded = false;
                var viewModel = (AbFolderListItemViewModel)DataContext;
                // Collapsing clears every selection and CheckAll.
                foreach (var documentViewModel in viewModel.DataSourceViewModel.FilteredFiles.Where(x => x.IsSelected))
                {
                    documentViewModel.IsSelected = false;
                }
                viewModel.CheckAll = false;
                // With few files the toggle button is hidden; the second animation to 210 replaces
                // the one to the saved height, so the grid ends at 210 when it was taller.
                if (viewModel.DataSourceViewModel.FilteredFiles.Count < AbFolderListItemViewModel.MinimumDocumentCountForToggleButton)
                {
                    viewModel.ShowToggleButton = false;
                    if (DataGridContainer.Height - CollapsedFolderListItemWith3ItemsOrLessDefaultHeight > 1)
                    {
                        StartAnimation(DataGridContainer, HeightProperty, CollapsedFolderListItemWith3ItemsOrLessDefaultHeight, 500);
                    }
                }
            }
            else
            {
                // Saved before the animation starts so that collapsing returns to the height shown
                // now.
                _oldDataGridHeight = DataGridContainer.ActualHeight;
                SetControlHeight(height);
                DataGrid.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                // The outer scrollbar is hidden while the grid fills the view and scrolls itself.
                MainView.ShowVerticalScrollbar(false);
                ExpandLinkTitle.Text = AbstractApplication.Language.GetTranslation("EverDoc.Main.Content.CollapseFolder");
                IsExpanded = true;
            }
        }

        private void SetControlHeight(double height)
        {
            // Used both for expanding and for following resizes; each completion scrolls this item
            // into view.
            StartAnimation(DataGridContainer, HeightProperty, height, 500, ExpansionComplete);
        }

        private void ExpansionComplete(object o, EventArgs e)
        {
            // Brings this item's DataContext into view in the virtualized outer list after the
            // height animation ends.
            VirtualizedItemsControlHelper.VirtualizedScrollIntoView(MainView.ItemsControlInstance,
                _log, DataContext);
        }

        /// <summary>
        /// A PasswordBox cannot be bound, so the typed password goes to the document that is
        /// printed; the OK command then checks it.
        /// </summary>
        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // With no selected document the typed password is not stored anywhere.
            if (((AbFolderListItemViewModel)DataContext).SelectedDocument is { } document)
            {
                document.Password = ((PasswordBox)sender).Password;
            }
        }

        private void ExpandOnChecked(object sender, RoutedEventArgs e)
        {
            var viewModel = (AbFolderListItemViewModel)DataContext;
            // Checking a document expands a collapsed grid and forces the toggle button visible,
            // even for folders below the threshold, so the user can collapse again.
            if (viewModel.AnyDocumentChecked && !IsExpanded)
            {
                ToggleDataGrid();
                viewModel.ShowToggleButton = true;
            }
        }
    }
}
