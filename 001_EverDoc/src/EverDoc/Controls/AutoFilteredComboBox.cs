/*
 * A ComboBox that filters its own items while the user types. Each user change to the text or
 * caret refreshes the default collection view of ItemsSource, whose filter keeps items whose
 * ToString contains the typed text. The control writes the placeholder, and the empty text on
 * focus, while the _silenceEvents counter is raised, so neither becomes a filter. Key handling
 * takes over the arrows, Enter, Escape and Tab: the arrows move a painted highlight kept in
 * _currentItemIndex, and Enter commits that row, an exact name match or, with CreateNewTags, the
 * typed text.
 */
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using Everdoc.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Everdoc.Controls
{
    public class AutoFilteredComboBox : ComboBox
    {
        /// <summary>
        /// Defaults are IsCaseSensitive false, DropDownOnFocus true and CreateNewTags false; the
        /// placeholder has no default, but a callback writes it into the text box.
        /// </summary>
        public static readonly DependencyProperty IsCaseSensitiveProperty =
            DependencyProperty.Register("IsCaseSensitive", typeof (bool), typeof (AutoFilteredComboBox),
                new UIPropertyMetadata(false));

        public static readonly DependencyProperty DropDownOnFocusProperty =
            DependencyProperty.Register("DropDownOnFocus", typeof (bool), typeof (AutoFilteredComboBox),
                new UIPropertyMetadata(true));

        public static readonly DependencyProperty CreateNewTagsProperty =
            DependencyProperty.Register("CreateNewTags", typeof (bool), typeof (AutoFilteredComboBox),
                new UIPropertyMetadata(false));

        public static readonly DependencyProperty PlaceholderProperty =
            DependencyProperty.Register("PlaceHolder", typeof (string), typeof (AutoFilteredComboBox), new UIPropertyMetadata(UpdatePlaceHolderProperty));

        /// <summary>
        /// Nesting counter: while it is above zero, text and caret changes made by the control
        /// itself do not refilter. Each SilenceEvents needs a matching UnSilenceEvents, which never
        /// takes the count below zero.
        /// </summary>
        int _silenceEvents;

        ICollectionView _collView;
        /// <summary>
        /// Index into Items of the row highlighted with the arrow keys. A value of -1 means none,
        /// and Enter then searches for an item named exactly like the text.
        /// </summary>
        int _currentItemIndex;

        /// <summary>
        /// Resolved once, before the control is in a tree, so only its own or the application's
        /// resources can supply them; TryFindResource gives null when neither does.
        /// </summary>
        readonly Brush _rowSelectedBackground;
        readonly Brush _rowSelectedBorderBrush;
        readonly Brush _rowBackground;

        public AutoFilteredComboBox()
        {
            // ComboBox raises no event for Text changes, so a property descriptor reports them to
            // OnTextChanged.
            DependencyPropertyDescriptor.FromProperty(TextProperty, typeof (AutoFilteredComboBox)).
                AddValueChanged(this, OnTextChanged);
            RegisterIsCaseSensitiveChangeNotification();
            // The property descriptors hold this control while its handlers are registered, so
            // they are removed when it is unloaded and registered again when it is loaded.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            this._rowSelectedBackground = (Brush)TryFindResource("EverDocLighterGray");
            this._rowSelectedBorderBrush = (Brush) TryFindResource("EverDocLighterGray");
            this._rowBackground = Brushes.White;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing first keeps the constructor's registration from being doubled.
            OnUnloaded(sender, e);
            DependencyPropertyDescriptor.FromProperty(TextProperty, typeof (AutoFilteredComboBox)).
                AddValueChanged(this, OnTextChanged);
            RegisterIsCaseSensitiveChangeNotification();
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            DependencyPropertyDescriptor.FromProperty(TextProperty, typeof (AutoFilteredComboBox)).
                RemoveValueChanged(this, OnTextChanged);
            DependencyPropertyDescriptor.FromProperty(IsCaseSensitiveProperty, typeof (AutoFilteredComboBox)).
                RemoveValueChanged(this, OnIsCaseSensitiveChanged);
        }

        protected override void OnDropDownOpened(EventArgs e)
        {
            // The highlight starts on the selected row, so the first Down goes to the row after
            // it; with no selection SelectedIndex is -1 and Down lands on row 0.
            _currentItemIndex = SelectedIndex;
            base.OnDropDownOpened(e);
        }

        [Description("The way the combo box treats the case sensitivity of typed text")]
        [Category("AutoFiltered ComboBox")]
        [DefaultValue(true)]
        public bool IsCaseSensitive
        {
            [DebuggerStepThrough]
            get { return (bool) GetValue(IsCaseSensitiveProperty); }
            [DebuggerStepThrough]
            set { SetValue(IsCaseSensitiveProperty, value); }
        }

        protected virtual void OnIsCaseSensitiveChanged(object sender, EventArgs e)
        {
            // OnTextChanged does nothing while IsTextSearchEnabled is true, so case-sensitive
            // filtering turns the built-in search off; the refresh re-matches the current text
            // with the new comparison.
            if (IsCaseSensitive)
                IsTextSearchEnabled = false;

            RefreshFilter();
        }

        void RegisterIsCaseSensitiveChangeNotification()
        {
            DependencyPropertyDescriptor.FromProperty(IsCaseSensitiveProperty, typeof (AutoFilteredComboBox)).
                AddValueChanged(this, OnIsCaseSensitiveChanged);
        }

        [Description("The way the combo box behaves when it receives focus")]
        [Category("AutoFiltered ComboBox")]
        [DefaultValue(true)]
        public bool DropDownOnFocus
        {
            [DebuggerStepThrough]
            get { return (bool) GetValue(DropDownOnFocusProperty); }
            [DebuggerStepThrough]
            set { SetValue(DropDownOnFocusProperty, value); }
        }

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

        public static void UpdatePlaceHolderProperty(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var comboBox = sender as AutoFilteredComboBox;

            if (comboBox == null)
                return;

            if (e.NewValue == null)
                return;

            // The template may not be applied yet; OnApplyTemplate writes the placeholder then.
            // Silenced like the other placeholder writes, so it is not taken as a filter.
            if (comboBox.EditableTextBox != null)
            {
                comboBox.SilenceEvents();
                comboBox.EditableTextBox.Text = (string)e.NewValue;
                comboBox.UnSilenceEvents();
            }
        }

        [Category("AutoFiltered ComboBox")]
        [DefaultValue(true)]
        public string PlaceHolder
        {
            [DebuggerStepThrough]
            get { return (string)GetValue(PlaceholderProperty); }
            [DebuggerStepThrough]
            set { SetValue(PlaceholderProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            EditableTextBox.SelectionChanged += EditableTextBox_SelectionChanged;
            // If the placeholder was set before the template was applied, this is where it first
            // reaches the text box.
            SilenceEvents();
            EditableTextBox.Text = PlaceHolder;
            UnSilenceEvents();

            EditableTextBox.GotFocus += TextBoxGotFocus;
            EditableTextBox.LostFocus += TextBoxLostFocus;

            ItemsPopup.Focusable = true;
        }

        void TextBoxLostFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            // Leaving the text box shows the placeholder again and closes the list, without the
            // placeholder filtering the items.
            SilenceEvents();
            EditableTextBox.Text = PlaceHolder;
            IsDropDownOpen = false;
            UnSilenceEvents();
        }

        void TextBoxGotFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            // Removes the placeholder without refiltering, so the list keeps whatever filter was
            // last applied until the user types.
            SilenceEvents();
            EditableTextBox.Text = "";
            UnSilenceEvents();
        }

        TextBox EditableTextBox
        {
            get { return (TextBox)GetTemplateChild("PART_EditableTextBox"); }
        }

        Popup ItemsPopup
        {
            get { return (Popup)GetTemplateChild("PART_Popup"); }
        }

        ScrollViewer ItemsScrollViewer
        {
            get
            {
                // Relies on the popup naming its border DropDownBorder with a ScrollViewer as its
                // child; any other template yields null, and scrolling is then skipped.
                var dropDownBorder = ItemsPopup.FindName("DropDownBorder") as Border;

                if (dropDownBorder == null)
                {
                    return null;
                }

                return dropDownBorder.Child as ScrollViewer;
            }
        }

        void EditableTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Caret and selection moves by the user refilter the list and scroll it to the top;
            // moves made by the control are silenced.
            if (_silenceEvents > 0)
                return;

            RefreshFilter();
            ScrollItemsToTop();
        }

        void ClearFilter()
        {
            // Zeroing the span makes FilterPredicate use the whole text again; emptying Text then
            // lets OnTextChanged, when it runs, show all items and drop the highlight.
            _length = 0;
            _start = 0;
            RefreshFilter();
            Text = "";
            ScrollItemsToTop();
        }

        void SilenceEvents()
        {
            _silenceEvents++;
        }

        void UnSilenceEvents()
        {
            if (_silenceEvents > 0)
                _silenceEvents--;
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            if (ItemsSource == null)
                return;
            if (DropDownOnFocus)
                IsDropDownOpen = true;
        }

        void ScrollItemsToTop()
        {
            var scrollViewer = ItemsScrollViewer;

            if (scrollViewer == null)
            {
                return;
            }

            scrollViewer.ScrollToTop();
        }

        void RefreshFilter()
        {
            if (ItemsSource == null)
                return;
            // The default view is shared by every control that shows the default view of the same
            // collection, so this filter applies there too.
            _collView = CollectionViewSource.GetDefaultView(ItemsSource);
            _collView.Refresh();
            // The list opens only for non-blank text, so matches appear while typing, but an empty
            // box does not pop the list up.
            if (!string.IsNullOrWhiteSpace(Text))
                IsDropDownOpen = true;
        }

        /// <summary>
        /// Span of the text that is left out of the pattern when it reaches the end of the text;
        /// ClearFilter zeroes both fields.
        /// </summary>
        int _start;
        int _length;

        /// <summary>
        /// Keeps an item when its ToString contains the pattern anywhere: with Text "voi",
        /// "Invoice" passes. Null items are dropped, and an empty text keeps all items.
        /// </summary>
        bool FilterPredicate(object value)
        {
            if (value == null)
                return false;
            if (Text.Length == 0)
                return true;

            var pattern = Text;

            // Example: Text "invoice" with _start 3 and _length 4 gives 3 + 4 = 7, the text's
            // length, so only "inv" is matched.
            if (_length > 0)
                if (_start + _length == Text.Length)
                    pattern = pattern.Substring(0, _start);

            return CultureInfo.CurrentCulture.CompareInfo.
                       IndexOf(value.ToString(),
                           pattern,
                           IsCaseSensitive ? CompareOptions.Ordinal : CompareOptions.OrdinalIgnoreCase) >= 0;
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (newValue != null)
            {
                // The new view is sorted ascending by Name and filtered here. _collView ends on
                // whichever view was handled last; RefreshFilter fetches the view again before
                // using it.
                _collView = CollectionViewSource.GetDefaultView(newValue);
                _collView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                _collView.Filter += FilterPredicate;
            }
            if (oldValue != null)
            {
                _collView = CollectionViewSource.GetDefaultView(oldValue);
                _collView.Filter -= FilterPredicate;
            }
            base.OnItemsSourceChanged(oldValue, newValue);
        }

        void OnTextChanged(object sender, EventArgs e)
        {
            if (IsTextSearchEnabled)
                return;
            if (_silenceEvents != 0)
                return;
            RefreshFilter();
            // The typed text refilters the list, so a row highlighted before (or the selection
            // the list opened on) no longer applies and Enter looks for the exact match.
            _currentItemIndex = -1;
            if (Text.Length <= 0)
                return;

            // Moving the caret raises SelectionChanged, which would refilter and scroll a second
            // time; silencing skips that second pass.
            SilenceEvents();
            EditableTextBox.CaretIndex = Text.Length;
            UnSilenceEvents();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:

                    // Typed text with no highlighted row: with CreateNewTags the string itself
                    // becomes the selection; otherwise only an item whose Name equals the text,
                    // case included, is taken.
                    if (_currentItemIndex == -1 && !string.IsNullOrWhiteSpace(Text))
                    {
                        if (this.CreateNewTags)
                        {
                            this.SelectedItem = this.Text;
                        }
                        else
                        {
                            var found = false;

                            // Items holds only the rows that passed the filter, and each item is
                            // cast to TagViewModel.
                            foreach (TagViewModel item in this.Items)
                            {
                                if (item.Name.Equals(this.Text, StringComparison.Ordinal))
                                {
                                    this.SelectedItem = item;
                                    found = true;
                                    break;
                                }
                            }

                            // With no exact match, leaving the switch here skips closing and
                            // clearing, so the text and the list stay as they are for correction.
                            if (!found)
                                break;
                        }
                    }
                    else
                    {
                        // Commits the highlighted row if its index is still inside the filtered
                        // items; blank text with no highlight selects nothing.
                        if (_currentItemIndex > -1 && _currentItemIndex < Items.Count)
                            SelectedItem = Items[_currentItemIndex];
                    }

                    IsDropDownOpen = false;
                    ClearFilter();
                    
                    break;
                case Key.Tab:
                    IsDropDownOpen = false;
                    break;
                case Key.Escape:
                    UnSilenceEvents();
                    ClearFilter();
                    IsDropDownOpen = false;
                    // Moving focus out of the text box lets its LostFocus handler restore the
                    // placeholder; returning skips the ComboBox's own key handling.
                    EditableTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                    return;
                case Key.Up:
                case Key.Down:

                    IsDropDownOpen = true;

                    // Restores the plain look of the row highlighted before, unless it is the
                    // selected row.
                    if (_currentItemIndex > -1 && _currentItemIndex != SelectedIndex && _currentItemIndex < Items.Count)
                    {
                        var previousItem =
                            (ComboBoxItem) ItemContainerGenerator.ContainerFromIndex(_currentItemIndex);
                        // Null when the row has no generated container, e.g. virtualized.
                        if (previousItem != null)
                        {
                            previousItem.Background = _rowBackground;
                            previousItem.BorderBrush = Brushes.Transparent;
                        }
                    }

                    if (e.Key == Key.Up || e.Key == Key.Down)
                    {
                        if (e.Key == Key.Up)
                        {
                            // Clamped to the list: Up from 0 stays on 0, and with 3 items Down
                            // from 2 goes to 3 and back to 2.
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

                        // Painting the container marks the row without changing SelectedItem. A
                        // row with no generated container gets no highlight.
                        var highlightedItem =
                            (ComboBoxItem) ItemContainerGenerator.ContainerFromIndex(_currentItemIndex);

                        if (highlightedItem != null)
                        {
                            highlightedItem.Background = _rowSelectedBackground;
                            highlightedItem.BorderBrush = _rowSelectedBorderBrush;
                            highlightedItem.BringIntoView();
                        }
                    }

                    // Marking the key handled stops the ComboBox from moving its own selection on
                    // the arrows.
                    e.Handled = true;
                    return;
            }

            base.OnPreviewKeyDown(e);
        }
    }
}
