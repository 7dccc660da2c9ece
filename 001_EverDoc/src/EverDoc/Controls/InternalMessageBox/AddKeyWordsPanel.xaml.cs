/*
 * Code-behind for a keyword panel that binds to a view model supplied by the caller and empties
 * its filtered combo box after every selection.
 */
using System.Windows.Controls;
using Everdoc.ViewModels;

namespace Everdoc.Controls.InternalMessageBox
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
            // The type check means the handler does nothing if it is wired to another kind of
            // control.
            AutoFilteredComboBox cb = sender as AutoFilteredComboBox;
            if (cb != null)
            {
                cb.Text = "";
                cb.SelectedIndex = -1;
            }
        }
    }
}
