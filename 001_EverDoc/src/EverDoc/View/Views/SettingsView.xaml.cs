namespace EverDoc.View.Views
{
    /// <summary>
    /// The settings (ViewNames.SettingsView): a menu of pages and the page that
    /// SettingsViewModel.SelectedView names.
    /// </summary>
    public partial class SettingsView
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
