/*
 * Code-behind for the scan message box, bound to the scan view model resolved from the
 * application's container, with a filter on the data sources it lists.
 */
using System.Windows.Data;
using Autofac;
using EverDoc.Model.Enums;
using EverDoc.ViewModel.ViewModels;
using EverDoc.ViewModel.ViewModels.Scan;

namespace EverDoc.View.Controls.InternalMessageBox
{
    public partial class ScanMessageBoxPanel 
    {
        public ScanMessageBoxPanel()
        {
            InitializeComponent();
            // The scan view's model holds the target data source, which can still be changed here.
            DataContext = App.DiContainer.Resolve<ScanContentViewModel>();
        }

        private void ActiveDataSources_OnFilter(object sender, FilterEventArgs e)
        {
           var dsVm = e.Item as DataSourceViewModel;
            // Keeps Ready, ScanAbort, Scanning and FolderNotFound sources and drops all other
            // states; items that are not data source view models keep the default Accepted value.
            if (dsVm != null)
                e.Accepted = (dsVm.State == DataSourceState.Ready || dsVm.State == DataSourceState.ScanAbort || dsVm.State == DataSourceState.Scanning || dsVm.State == DataSourceState.FolderNotFound);
        }
     }
}
