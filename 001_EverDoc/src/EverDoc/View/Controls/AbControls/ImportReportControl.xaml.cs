/*
 * Sizes the import report grid to the control. Whenever the control or its DataGrid changes size,
 * or the grid loads a row, the control's rendered width minus 20 is passed with the grid to the
 * view model's UpdateControlSize.
 */
using System.Windows;
using System.Windows.Controls;
using EverDoc.ViewModel.ViewModels;

namespace EverDoc.View.Controls.AbControls
{
    public partial class ImportReportControl
    {
        
        public ImportReportControl()
        {
            InitializeComponent();
            SizeChanged += DataGridSizeUpdate;
            DataGrid.SizeChanged += DataGridSizeUpdate;
            DataGrid.LoadingRow += DataGrid_LoadingRow; ;
        }

        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            UpdateDataGrid();
        }

        private void DataGridSizeUpdate(object sender, SizeChangedEventArgs e)
        {
            UpdateDataGrid();
        }

        private void UpdateDataGrid()
        {
            // Does nothing unless DataContext is an ImportReportViewModel.
            if (DataContext is ImportReportViewModel viewModel)
            {
                viewModel.UpdateControlSize(RenderSize.Width - 20, DataGrid);
            }
        }
    }
}
