/*
 * Supports the data source settings: it narrows a list to sources of type Ordner, clears an
 * auto-filtered combo box after each pick, and shows or collapses an explanation popup on mouse
 * events.
 */
using System.Windows.Controls;
using System.Windows.Data;
using EverDoc.Model.Enums;
using EverDoc.ViewModel.ViewModels;

namespace EverDoc.View.Controls.Content
{
    public partial class SettingsDataSourcesContent
    {
        public SettingsDataSourcesContent()
        {
            InitializeComponent();
        }

        private void CustomDataSources_OnFilter(object sender, FilterEventArgs e)
        {
            var current = e.Item as DataSourceViewModel;
            if (current != null)
            {
                // Every other source type is filtered out; items that are not a
                // DataSourceViewModel keep Accepted at its default of true.
                e.Accepted = current.SourceType == DataSourceType.Ordner;
            }
        }

        private void AutoFilteredComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Working from the sender rather than a named element lets this handler serve any
            // AutoFilteredComboBox, and it does nothing for other senders.
            var comboBox = sender as AutoFilteredComboBox;
            if (comboBox !=  null)
            {
                comboBox.Text = "";
                comboBox.SelectedIndex = -1;
            }
        }

        private void Explanation_OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ExplanationPopup.Visibility = System.Windows.Visibility.Visible;
        }

        private void Explanation_OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ExplanationPopup.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
