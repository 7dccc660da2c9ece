using System.Windows;
using System.Windows.Controls;
using AbGui;
using AbSettings;

namespace Everdoc.Controls.InternalMessageBox
{
    /// <summary>
    /// Interaktionslogik für GoToDataSourceMessageBoxPanel.xaml
    /// </summary>
    public partial class GoToDataSourceMessageBoxPanel
    {
        public GoToDataSourceMessageBoxPanel()
        {
            InitializeComponent();
            // Binds to the application-wide base view model, not a per-dialog one.
            DataContext = App.EverDocBaseViewModel;
        }
    }
}
