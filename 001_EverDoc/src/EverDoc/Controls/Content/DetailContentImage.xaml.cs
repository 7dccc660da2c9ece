/*
 * Backs an image detail view that resets its auto-complete box after every selection and shows or
 * collapses an explanation popup on mouse events.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Everdoc.Utils;

namespace Everdoc.Controls.Content
{
    /// <summary>
    /// Interaction logic for DetailContentImage.xaml
    /// </summary>
    public partial class DetailContentImage
    {
        public DetailContentImage()
        {
            LanguageHelper.BindToCurrentCultureInfo(this);
            InitializeComponent();
        }

        /// <summary>
        /// Setting the text to empty and the index to -1 leaves the box blank with nothing
        /// selected, ready for the next entry.
        /// </summary>
        private void AutoCompleteTextBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AutoCompleteTextBox.Text = "";
            AutoCompleteTextBox.SelectedIndex = -1;
        }

        private void Explanation_OnMouseEnter(object sender, MouseEventArgs e)
        {
            ExplanationPopup.Visibility = Visibility.Visible;
        }

        private void Explanation_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Collapsed, unlike Hidden, also gives up the popup's layout space.
            ExplanationPopup.Visibility = Visibility.Collapsed;
        }
    }
}
