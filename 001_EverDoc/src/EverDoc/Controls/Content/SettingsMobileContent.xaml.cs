using System.Windows;
using Everdoc.Properties;
using Everdoc.Utils;

namespace Everdoc.Controls.Content
{
    public partial class SettingsMobileContent
    {
        public SettingsMobileContent()
        {
            InitializeComponent();
        }

        private void ActiveDataSources_OnFilter(object sender, System.Windows.Data.FilterEventArgs e)
        {
            var current = e.Item as ViewModels.DataSourceViewModel;

            if (current != null)
            {
                // Accepts the same four states as the scan view, so both lists show the same
                // sources; other item types keep the default acceptance.
                e.Accepted = current.State == Models.DataSourceState.Ready
                             || current.State == Models.DataSourceState.ScanAbort
                             || current.State == Models.DataSourceState.Scanning
                             || current.State == Models.DataSourceState.FolderNotFound;
            }
        }
    }
}
