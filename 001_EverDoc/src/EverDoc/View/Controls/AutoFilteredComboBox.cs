/*
 * Filters the dropdown of an editable ComboBox as the user types. Each text change refreshes the
 * default collection view of ItemsSource, which is sorted by Name, and FilterPredicate keeps items
 * that contain the typed text. Text and IsCaseSensitive changes arrive through
 * DependencyPropertyDescriptor handlers. The control's own writes, such as the placeholder and
 * caret moves, are wrapped in SilenceEvents/UnSilenceEvents so they are not treated as typing. Up
 * and Down move a painted highlight held in _currentItemIndex, which OnDropDownOpened seeds and
 * OnTextChanged resets. Enter turns that highlight, an exact name match or the typed text into
 * SelectedItem.
 */
using EverDoc.ViewModel.ViewModels;
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace EverDoc.View.Controls
{
    public class AutoFilteredComboBox : ComboBox
    {
        /// <summary>
        /// Nesting depth of SilenceEvents calls. OnTextChanged and EditableTextBox_SelectionChanged
        /// do nothing while it is above zero, so paired calls may nest.
        /// </summary>
        int _silenceEvents;
        /// <summary>
        /// Default view last touched by RefreshFilter or OnItemsSourceChanged.
        /// </summary>
        ICollectionView _collView;
        /// <summary>
        /// Index of the row highlighted with Up/Down, or -1 when none. Enter reads it to decide
        /// what to select.
        /// </summary>
        int _currentItemIndex;

        public AutoFilteredComboBox()
        {
            DependencyPropertyDescriptor.FromProperty(TextProperty, typeof(AutoFilteredComboBox))
              .AddValueChanged(this, OnTextChanged);
            this.RegisterIsCaseSensitiveChangeNotification();
            // The property descriptors hold this control while its handlers are registered, so
            // they are removed when it is unloaded and registered again when it is loaded.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // WPF's text search would select the first item starting with the typed letter; the
            // list is filtered by the typed text instead (OnTextChanged).
            IsTextSearchEnabled = false;

            // Looked up once at construction. TryFindResource yields null when no resource has
            // that key.
            _rowSelectedBackground = (Brush)TryFindResource("EverDocLighterGray");
            _rowSelectedBorderBrush = (Brush)TryFindResource("EverDocLighterGray");
            _rowBackground = Brushes.White;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing first keeps the constructor's registration from being doubled.
            OnUnloaded(sender, e);
            DependencyPropertyDescriptor.FromProperty(TextProperty, typeof(AutoFilteredComboBox))
              .AddValueChanged(this, OnTextChanged);
            this.RegisterIsCaseSensitiveChangeNotification();
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            DependencyPropertyDescriptor.FromProperty(TextProperty, typeof(AutoFilteredComboBox))
              .RemoveValueChanged(this, OnTextChanged);
            DependencyPropertyDescriptor.FromProperty(IsCaseSensitiveProperty, typeof(AutoFilteredComboBox))
              .RemoveValueChanged(this, OnIsCaseSensitiveChanged);
        }

        protected override void OnDropDownOpened(System.EventArgs e)
        {
            // Arrow navigation starts from the current selection, and Enter pressed without any
            // arrow key reselects it.
            _currentItemIndex = SelectedIndex;

            base.OnDropDownOpened(e);
        }

        #region IsCaseSensitive DependencyProperty


        [Description("The way the combo box treats the case sensitivity of typed text")]
        [Category("AutoFiltered ComboBox")]
        [DefaultValue(true)]
        public bool IsCaseSensitive
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(IsCaseSensitiveProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsCaseSensitiveProperty, value); }
        }
        public static readonly DependencyProperty IsCaseSensitiveProperty =
          DependencyProperty.Register("IsCaseSensitive", typeof(bool), typeof(AutoFilteredComboBox), new UIPropertyMetadata(false));

        /// <summary>
        /// Keeps text search off while case sensitivity is on, because OnTextChanged skips
        /// filtering whenever text search is enabled. It then refilters so the new comparison mode
        /// applies at once.
        /// </summary>
        protected virtual void OnIsCaseSensitiveChanged(object sender, EventArgs e)
        {
            if (IsCaseSensitive)
            {
                IsTextSearchEnabled = false;
            }
            RefreshFilter();
        }

        /// <summary>
        /// Paired with the RemoveValueChanged call in OnUnloaded.
        /// </summary>
        void RegisterIsCaseSensitiveChangeNotification()
        {
            DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(IsCaseSensitiveProperty,
                                                                                                typeof(AutoFilteredComboBox));
            descriptor.AddValueChanged(this, OnIsCaseSensitiveChanged);
        }

        #endregion

        #region DropDownOnFocus DependencyProperty

        [Description("The way the combo box behaves when it receives focus")]
        [Category("AutoFiltered ComboBox")]
        [DefaultValue(true)]
        public bool DropDownOnFocus
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(DropDownOnFocusProperty); }
            [DebuggerStepThrough]
            set { SetValue(DropDownOnFocusProperty, value); }
        }
        public static readonly DependencyProperty DropDownOnFocusProperty =
          DependencyProperty.Register("DropDownOnFocus", typeof(bool), typeof(AutoFilteredComboBox), new UIPropertyMetadata(true));

        #endregion

        #region CreateNewTags DependencyProperty

        [Description("The way the combo box behaves when it receives focus")]
        [Category("AutoFiltered ComboBox")]
        [DefaultValue(true)]
        public bool CreateNewTags
        {
            [DebuggerStepThrough]
            get { return (bool)GetValue(CreateNewTagsProperty); }
            [DebuggerStepThrough]
            set { SetValue(CreateNewTagsProperty, value); }
        }
        public static readonly DependencyProperty CreateNewTagsProperty =
          DependencyProperty.Register("CreateNewTags", typeof(bool), typeof(AutoFilteredComboBox), new UIPropertyMetadata(false));

        #endregion

        #region Placeholder
        public static void UpdatePlaceHolderProperty(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Before the template is applied EditableTextBox is null; OnApplyTemplate writes the
            // placeholder then. Silenced like the other placeholder writes, so it is not taken as
            // a filter.
            AutoFilteredComboBox comboBoxNode = sender as AutoFilteredComboBox;
            if (comboBoxNode != null && e.NewValue != null && comboBoxNode.EditableTextBox != null)
            {
                comboBoxNode.SilenceEvents();
                comboBoxNode.EditableTextBox.Text = e.NewValue as string;
                comboBoxNode.UnSilenceEvents();
            }
        }
        public static readonly DependencyProperty PlaceholderProperty =
          DependencyProperty.Register("PlaceHolder", typeof(string), typeof(AutoFilteredComboBox), new UIPropertyMetadata(UpdatePlaceHolderProperty));

        [Category("AutoFiltered ComboBox")]
        [DefaultValue(true)]
        public string PlaceHolder
        {
            [DebuggerStepThrough]
            get { return (string)GetValue(PlaceholderProperty); }
            [DebuggerStepThrough]
            set { SetValue(PlaceholderProperty, value); }
        }
        #endregion
        /// <summary>
        /// Writes the placeholder once the template's text box exists. The write is silenced so it
        /// does not filter the list.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            EditableTextBox.SelectionChanged += new RoutedEventHandler(EditableTextBox_SelectionChanged);
            SilenceEvents();
            EditableTextBox.Text = PlaceHolder;
            EditableTextBox.TextWrapping = TextWrapping.Wrap;
            UnSilenceEvents();

            EditableTextBox.GotFocus += TextBoxGotFocus;
            EditableTextBox.LostFocus += TextBoxLostFocus;

            ItemsPopup.Focusable = true;
        }

        /// <summary>
        /// Leaving the text box restores the placeholder and closes the list. TextBoxGotFocus
        /// empties it again, so typing starts from empty text.
        /// </summary>
        void TextBoxLostFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            SilenceEvents();
            EditableTextBox.Text = PlaceHolder;
            IsDropDownOpen = false;
            UnSilenceEvents();
        }

        void TextBoxGotFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            SilenceEvents();
            EditableTextBox.Text = "";
            UnSilenceEvents();
        }

        /// <summary>
        /// Looked up in the template on each access, and null before the template is applied.
        /// </summary>
        TextBox EditableTextBox { get { return (TextBox)GetTemplateChild("PART_EditableTextBox"); } }

        Popup ItemsPopup { get { return (Popup)GetTemplateChild("PART_Popup"); } }

        /// <summary>
        /// Reaches the dropdown's ScrollViewer through an element named DropDownBorder in the
        /// popup. Null when there is no such Border or its child is not a ScrollViewer.
        /// </summary>
        ScrollViewer ItemsScrollViewer
        {
            get
            {
                Border border = ItemsPopup.FindName("DropDownBorder") as Border;
                if (border == null)
                    return null;
                return border.Child as ScrollViewer;
            }
        }

        /// <summary>
        /// Caret and selection moves in the text box refilter the list and scroll it to the top,
        /// unless the move came from a silenced write.
        /// </summary>
        void EditableTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (_silenceEvents > 0)
                return;

            RefreshFilter();
            ScrollItemsToTop();
        }

        /// <summary>
        /// Refilters with the current text first. Assigning an empty Text then goes through
        /// OnTextChanged, which refilters again, unless events are silenced, so every item shows.
        /// </summary>
        void ClearFilter()
        {
            _length = 0;
            _start = 0;
            RefreshFilter();
            this.Text = "";
            ScrollItemsToTop();
        }

        void SilenceEvents()
        {
            _silenceEvents++;
        }

        /// <summary>
        /// Never drops below zero, so an unmatched call leaves the count at zero.
        /// </summary>
        void UnSilenceEvents()
        {
            if (_silenceEvents > 0)
                _silenceEvents--;
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // Without an ItemsSource there is nothing to show, so the list stays closed.
            if (ItemsSource == null)
                return;
            if (DropDownOnFocus)
                IsDropDownOpen = true;
        }

        void ScrollItemsToTop()
        {
            ScrollViewer scrollViewer = ItemsScrollViewer;
            if (scrollViewer == null)
                return;
            scrollViewer.ScrollToTop();
        }

        /// <summary>
        /// Refresh reruns FilterPredicate on each item of the default view. The list opens only
        /// when the text holds more than whitespace, so clearing the text does not pop it open.
        /// </summary>
        void RefreshFilter()
        {
            if (ItemsSource == null)
                return;
            _collView = CollectionViewSource.GetDefaultView(ItemsSource);
            _collView.Refresh();

            if(!string.IsNullOrWhiteSpace(this.Text))
            {
                IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Null items are always hidden, and empty text keeps every other item. Otherwise an item
        /// stays when its ToString() contains the text anywhere, not only at the start. With
        /// IsCaseSensitive off, "doc" keeps "EverDoc"; with it on, it does not.
        /// </summary>
        bool FilterPredicate(object value)
        {
            if (value == null)
                return false;

            if (Text.Length == 0)
                return true;

            string text = Text;
            if (_length > 0 && _start + _length == Text.Length)
                text = text.Substring(0, _start);

            return CultureInfo.CurrentCulture.CompareInfo.IndexOf(value.ToString(), text,
                                                                  IsCaseSensitive
                                                                      ? CompareOptions.Ordinal
                                                                      : CompareOptions.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Hooks the filter and an ascending sort by Name onto the new source's default view. It
        /// unhooks the filter from the old view before the base class switches sources.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (newValue != null)
            {
                _collView = CollectionViewSource.GetDefaultView(newValue);
                _collView.SortDescriptions.Add(new SortDescription(nameof(TagViewModel.Name), ListSortDirection.Ascending));
                _collView.Filter += FilterPredicate;
            }
            if (oldValue != null)
            {
                _collView = CollectionViewSource.GetDefaultView(oldValue);
                _collView.Filter -= FilterPredicate;
            }
            base.OnItemsSourceChanged(oldValue, newValue);
        }

        /// <summary>
        /// Ignored while text search is on or a silenced write is in progress.
        /// </summary>
        void OnTextChanged(object sender, EventArgs e)
        {
            if (IsTextSearchEnabled || _silenceEvents != 0)
                return;
            RefreshFilter();
            // The typed text refilters the list, so a row highlighted before (or the selection
            // the list opened on) no longer applies and Enter looks for the exact match.
            _currentItemIndex = -1;

            if (Text.Length <= 0)
                return;

            // Moving the caret raises the text box's SelectionChanged. Silencing keeps that from
            // refiltering a second time.
            SilenceEvents();
            EditableTextBox.CaretIndex = Text.Length;
            UnSilenceEvents();
        }

        /// <summary>
        /// Runs in the preview phase, before the ComboBox's own key handling. Up and Down mark the
        /// event handled, and Escape returns without calling the base class.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    // When no row is highlighted: with CreateNewTags, the typed string itself
                    // becomes SelectedItem; otherwise only a tag whose Name equals the text
                    // exactly, by ordinal, case-sensitive comparison, is selected.
                    if (_currentItemIndex == -1 && !string.IsNullOrWhiteSpace(Text))
                    {
                        if(CreateNewTags)
                        {
                            this.SelectedItem = this.Text;
                        }
                        else
                        {
                            bool tagSelected = false;
                            foreach(TagViewModel tag in this.Items)
                            {
                                if (tag.Name.Equals(this.Text, StringComparison.Ordinal))
                                {
                                    this.SelectedItem = tag;
                                    tagSelected = true;
                                    break;
                                }
                            }

                            // This break leaves the switch. With no exact match the list stays
                            // open, the text is kept, and the key goes on to the base class.
                            if (!tagSelected) break;
                        }
                    }
                    else if (_currentItemIndex > -1 && _currentItemIndex < Items.Count)
                    {
                        // A highlighted row that is still within the items is selected.
                        SelectedItem = Items[_currentItemIndex];
                    }
                    // Each path that reaches here closes the list and clears the filter text.
                    IsDropDownOpen = false;
                    ClearFilter();
                    break;
                case Key.Tab:
                    IsDropDownOpen = false;
                    break;
                // Clears the filter, closes the list and moves focus on from the text box.
                case Key.Escape:
                    UnSilenceEvents();
                    ClearFilter();
                    IsDropDownOpen = false;
                    EditableTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                    return;
                case Key.Up:
                case Key.Down:
                    IsDropDownOpen = true;
                    //remove selection on current item
                    ComboBoxItem comboBoxItem;
                    // The previously highlighted row is repainted plain, unless it is the combo
                    // box's selected row.
                    if (_currentItemIndex > -1 && _currentItemIndex != SelectedIndex && _currentItemIndex < Items.Count)
                    {
                        comboBoxItem = (ComboBoxItem)ItemContainerGenerator.ContainerFromIndex(_currentItemIndex);
                        // Null when the row has no generated container, e.g. virtualized.
                        if (comboBoxItem != null)
                        {
                            comboBoxItem.Background = _rowBackground;
                            comboBoxItem.BorderBrush = Brushes.Transparent;
                        }
                    }

                    //change index
                    if (e.Key == Key.Up || e.Key == Key.Down)
                    {
                        // Clamped to the list. Up from 0 or from -1 lands on 0, Down from -1 lands
                        // on 0, and Down on the last of 3 items goes to 3 and back to 2.
                        if (e.Key == Key.Up)
                        {
                            _currentItemIndex--;
                            if (_currentItemIndex < 0)
                                _currentItemIndex = 0;
                        }
                        else if (e.Key == Key.Down)
                        {
                            _currentItemIndex++;
                            if (_currentItemIndex >= Items.Count)
                                _currentItemIndex = Items.Count - 1;
                        }
                    }

                    //add selection on new item
                    comboBoxItem = (ComboBoxItem)ItemContainerGenerator.ContainerFromIndex(_currentItemIndex);

                    // Containers exist only for generated rows, so a row with no container is
                    // neither painted nor scrolled into view.
                    if (comboBoxItem != null)
                    {
                        comboBoxItem.Background = _rowSelectedBackground;
                        comboBoxItem.BorderBrush = _rowSelectedBorderBrush;
                        comboBoxItem.BringIntoView();
                    }

                    // Marked handled so the base ComboBox does not also move the selection on the
                    // arrow key.
                    e.Handled = true;
                    return;
            }
            base.OnPreviewKeyDown(e);
        }

        private int _start,
                    _length;
        /// <summary>
        /// Highlight brushes for the row picked with the arrow keys. _rowBackground restores a row
        /// when the highlight leaves it.
        /// </summary>
        private readonly Brush _rowSelectedBackground;
        private readonly Brush _rowSelectedBorderBrush;
        private readonly Brush _rowBackground;
    }
}
