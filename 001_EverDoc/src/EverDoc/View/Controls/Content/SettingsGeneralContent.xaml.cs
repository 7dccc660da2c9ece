namespace EverDoc.View.Controls.Content
{
    /// <summary>
    /// Settings page "general": library folder, full-text option, printer forwarding, backup and
    /// set-up wizard (SettingsViewModel).
    /// </summary>
    public partial class SettingsGeneralContent
    {
        public SettingsGeneralContent()
        {
            InitializeComponent();
        }
    }
}
