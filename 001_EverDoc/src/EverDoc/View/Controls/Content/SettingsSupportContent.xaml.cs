namespace EverDoc.View.Controls.Content
{
    /// <summary>
    /// Settings page "support": version, manual and the collection of system information.
    /// </summary>
    public partial class SettingsSupportContent
    {
        public SettingsSupportContent()
        {
            InitializeComponent();
        }
    }
}
