/*
 * Backs a text detail view built on a FlowDocumentReader: when the reader's size or page views
 * change, it re-raises the view model's two page-navigation flags so bound controls re-check them,
 * and it also resets an auto-complete box and toggles an explanation popup.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Everdoc.Properties;
using Everdoc.Utils;
using Everdoc.ViewModels;

namespace Everdoc.Controls.Content
{
    public partial class DetailContentText
    {
        /// <summary>
        /// Holds the most recently constructed instance; each new construction replaces it.
        /// </summary>
        public static DetailContentText Instance { get; private set; }

        public DetailContentText()
        {
            Instance = this;
            LanguageHelper.BindToCurrentCultureInfo(this);
            InitializeComponent();

            // These subscriptions must come after InitializeComponent, because the
            // FlowDocumentReader field is only assigned while the XAML loads.
            FlowDocumentReader.SizeChanged += (sender, args) => FlowDocumentReaderOnSizeChanged();
            FlowDocumentReader.PageViewsChanged += (sender, args) => FlowDocumentReaderOnSizeChanged();
        }

        private void FlowDocumentReaderOnSizeChanged()
        {
            // With no DataContext, or one of another type, the as-cast gives null and the
            // notification is skipped.
            var viewModel = DataContext as EverDocBaseViewModel;
            if (viewModel != null)
            {
                viewModel.DetailContentTextViewModel.InvokePropertyChanged(nameof(DetailContentTextViewModel.CanShowNextPageParam));
                viewModel.DetailContentTextViewModel.InvokePropertyChanged(nameof(DetailContentTextViewModel.CanShowPreviousPageParam));
            }
        }

        private void AutoCompleteTextBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AutoCompleteTextBox.Text = "";
            AutoCompleteTextBox.SelectedIndex = -1;
        }

        private void Explanation_OnMouseEnter(object sender, MouseEventArgs e)
        {
            ExplanationPopup.Visibility = System.Windows.Visibility.Visible;
        }

        private void Explanation_OnMouseLeave(object sender, MouseEventArgs e)
        {
            ExplanationPopup.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
