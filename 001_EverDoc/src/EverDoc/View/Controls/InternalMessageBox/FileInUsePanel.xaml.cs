using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using EverDoc.Helpers;
using EverDoc.ViewModel.ViewModels;

namespace EverDoc.View.Controls.InternalMessageBox {
    /// <summary>
    /// The control to close processes which are using a file
    /// </summary>
    public partial class FileInUsePanel {
        /// <summary>
        /// Creates a new object
        /// </summary>
        /// <param name="processes">The processes for which the panel is shown</param>
        public FileInUsePanel(ObservableCollection<Process> processes) {
            InitializeComponent();
            // The panel's only state is a view model built from the given processes.
            DataContext = new FileInUsePanelViewModel(processes);
        }
    }
}
