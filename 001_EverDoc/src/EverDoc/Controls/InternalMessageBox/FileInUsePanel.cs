/*
 * Code-behind for a panel that builds its own view model from a collection of processes the caller
 * passes in.
 */
using System.Diagnostics;
using System.Windows.Controls;
using AbGui;
using Everdoc.ViewModels;

namespace Everdoc.Controls.InternalMessageBox
{
    /// <summary>
    /// Interaktionslogik für FileInUsePanel.xaml
    /// </summary>
    public partial class FileInUsePanel : UserControl
    {
        public FileInUsePanel(System.Collections.ObjectModel.ObservableCollection<Process> processes)
        {
            InitializeComponent();
            DataContext = new FileInUsePanelViewModel(processes);
        }
    }
}
