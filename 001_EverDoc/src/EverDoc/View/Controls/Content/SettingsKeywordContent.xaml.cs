/*
 * Lets the Return key in the tag text box run the add-tag command only while the add button is
 * enabled, so Enter follows the button's state.
 */
using System.Windows.Input;
using EverDoc.ViewModel.ViewModels;

namespace EverDoc.View.Controls.Content
{
    public partial class SettingsKeywordContent
    {
        public SettingsKeywordContent()
        {
            InitializeComponent();
        }

        private void AddTagTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && AddTagButton.IsEnabled)
            {
                ((SettingsViewModel)DataContext).AddTagCommand.Execute(sender);
            }
        }
    }
}
