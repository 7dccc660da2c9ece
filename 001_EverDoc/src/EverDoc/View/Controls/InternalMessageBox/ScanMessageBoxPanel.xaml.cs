using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AbSettings;
using Artefact;
using Everdoc.Models;
using Everdoc.ViewModels;

namespace Everdoc.Controls.InternalMessageBox
{
    public partial class ScanMessageBoxPanel 
    {
        public ScanMessageBoxPanel()
        {
            InitializeComponent();
            DataContext = App.EverDocBaseViewModel;
        }

        /// <summary>
        /// Lists only sources that are Ready, ScanAbort, Scanning or FolderNotFound. Items that are
        /// not DataSourceViewModel keep the default Accepted value of true.
        /// </summary>
        private void ActiveDataSources_OnFilter(object sender, FilterEventArgs e)
        {
           var dsVm = e.Item as DataSourceViewModel;
            if (dsVm != null)
                e.Accepted = (dsVm.State == DataSourceState.Ready || dsVm.State == DataSourceState.ScanAbort || dsVm.State == DataSourceState.Scanning || dsVm.State == DataSourceState.FolderNotFound);
        }
     }
}
