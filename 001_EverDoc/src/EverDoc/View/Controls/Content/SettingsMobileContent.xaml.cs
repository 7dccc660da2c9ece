/*
 * Backs the mobile settings view, whose only logic filters a data source list by state.
 */
using EverDoc.Model.Enums;
using EverDoc.ViewModel.ViewModels;

namespace EverDoc.View.Controls.Content
{
    public partial class SettingsMobileContent
    {
        public SettingsMobileContent()
        {
            InitializeComponent();
        }

        private void ActiveDataSources_OnFilter(object sender, System.Windows.Data.FilterEventArgs e)
        {
            var current = e.Item as DataSourceViewModel;

            if (current != null)
            {
                // Accepts the same four states as the scan view's filter; other states are hidden,
                // and items that are not a DataSourceViewModel stay accepted by default.
                e.Accepted = current.State == DataSourceState.Ready
                             || current.State == DataSourceState.ScanAbort
                             || current.State == DataSourceState.Scanning
                             || current.State == DataSourceState.FolderNotFound;
            }
        }
    }
}
