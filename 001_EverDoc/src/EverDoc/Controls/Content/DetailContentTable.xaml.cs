/*
 * Code-behind for a user control that binds itself to the current culture before loading its
 * markup, empties its auto-complete box after each pick, and shows an explanation popup only while
 * the pointer is over its trigger.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AbSettings;

namespace Everdoc.Controls.Content
{
    public partial class DetailContentTable : UserControl
    {
        public DetailContentTable()
        {
            Utils.LanguageHelper.BindToCurrentCultureInfo(this);
            InitializeComponent();
        }

        private void AutoCompleteTextBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing text and selection readies the box for the next entry; if resetting the
            // index raises the event again, that pass finds nothing left to change.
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
