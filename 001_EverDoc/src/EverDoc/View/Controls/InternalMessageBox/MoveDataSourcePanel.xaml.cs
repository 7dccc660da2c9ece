using EverDoc.ViewModel.ViewModels;

namespace EverDoc.View.Controls.InternalMessageBox {
    /// <summary>
    /// An user control which is used to select a new data source.
    /// The control also permits to create one.
    /// </summary>
    public partial class MoveDataSourcePanel {
        /// <summary>
        /// The ctor
        /// </summary>
        /// <param name="moveDataSourceViewModel">The associated view model</param>
        public MoveDataSourcePanel(MoveDataSourceViewModel moveDataSourceViewModel) {
            InitializeComponent();
            // The caller supplies the view model, and the panel binds to it as given.
            DataContext = moveDataSourceViewModel;
        }
    }
}
