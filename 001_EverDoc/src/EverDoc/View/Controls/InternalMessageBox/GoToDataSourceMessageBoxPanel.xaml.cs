using Autofac;
using EverDoc.ViewModel.ViewModels.Scan;

namespace EverDoc.View.Controls.InternalMessageBox
{
    /// <summary>
    /// Interaktionslogik für GoToDataSourceMessageBoxPanel.xaml
    /// </summary>
    public partial class GoToDataSourceMessageBoxPanel
    {
        public GoToDataSourceMessageBoxPanel()
        {
            InitializeComponent();
            // Binds to the scan view's model, which names the data source the pages went to.
            DataContext = App.DiContainer.Resolve<ScanContentViewModel>();
        }
    }
}
