/*
 * Code-behind for the move-data-source panel, which uses a view model from the caller as the
 * binding source for its markup.
 */
using System.Windows;
using System.Windows.Controls;
using AbGui;
using AbSettings;
using Everdoc.ViewModels;

namespace Everdoc.Controls.InternalMessageBox
{
    /// <summary>
    /// Interaktionslogik für MoveDataSourcePanel.xaml
    /// </summary>
    public partial class MoveDataSourcePanel
    {
        public MoveDataSourcePanel(MoveDataSourceViewModel moveDataSourceViewModel)
        {
            InitializeComponent();
            DataContext = moveDataSourceViewModel;
        }
    }
}
