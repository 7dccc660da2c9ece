/*
 * Code-behind of the keyword panel. It sets the given view model as DataContext and, after each
 * pick in an AutoFilteredComboBox, empties the box's text and selection for the next keyword.
 */
using EverDoc.ViewModel.ViewModels;
using System.Windows.Controls;

namespace EverDoc.View.Controls.InternalMessageBox
{
    /// <summary>
    /// Interaktionslogik für AddKeyWordsPanel.xaml
    /// </summary>
    public partial class AddKeyWordsPanel : UserControl
    {
        public AddKeyWordsPanel(AddKeyWordsPanelViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }

        private void AutoFilteredComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is AutoFilteredComboBox comboBox)
            {
                comboBox.Text = "";
                comboBox.SelectedIndex = -1;
            }
        }
    }
}
