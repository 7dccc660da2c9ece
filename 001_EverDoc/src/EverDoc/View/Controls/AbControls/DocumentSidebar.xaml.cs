/*
 * Code-behind for a document sidebar: it clears the autocomplete box after each pick and shows or
 * hides an explanation grid that the host supplies through the ExplanationPopup dependency
 * property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EverDoc.View.Controls.AbControls
{
    /// <summary>
    /// Interaction logic for DocumentSidebar.xaml
    /// </summary>
    public partial class DocumentSidebar : UserControl
    {
        /// <summary>
        /// Defaults to null; the hover handlers dereference it, so the host must set it before the
        /// explanation element is hovered.
        /// </summary>
        public static readonly DependencyProperty ExplanationPopupProperty =
            DependencyProperty.Register(nameof(ExplanationPopup), typeof(Grid), typeof(DocumentSidebar),
                new UIPropertyMetadata(null));

        public Grid ExplanationPopup
        {
            get { return (Grid)GetValue(ExplanationPopupProperty); }
            set { SetValue(ExplanationPopupProperty, value); }
        }

        public DocumentSidebar()
        {
            EverDoc.Helpers.LanguageHelper.BindToCurrentCultureInfo(this);
            InitializeComponent();
        }

        private void AutoCompleteTextBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the text and resetting the index after a pick leaves the box empty for the
            // next entry.
            AutoCompleteTextBox.Text = "";
            
            AutoCompleteTextBox.SelectedIndex = -1;
        }

        private void Explanation_OnMouseEnter(object sender, MouseEventArgs e)
        {
            ExplanationPopup.Visibility = Visibility.Visible;
        }

        private void Explanation_OnMouseLeave(object sender, MouseEventArgs e)
        {
            ExplanationPopup.Visibility = Visibility.Collapsed;
        }
    }
}
