/*
 * Drives the scan view: a collection-view filter keeps only data sources in four states, and a
 * selection change makes every listed scan image run its validation again.
 */
using System.Windows.Controls;
using System.Windows.Data;
using EverDoc.Model.Enums;
using EverDoc.ViewModel.ViewModels;
using EverDoc.ViewModel.ViewModels.Scan;

namespace EverDoc.View.Controls.Content
{
    /// <summary>
    /// Interaction logic for ScanContent.xaml
    /// </summary>
    public partial class ScanContent
    {
        public ScanContent()
        {
            InitializeComponent();
        }

        private void ActiveDataSources_OnFilter(object sender, FilterEventArgs e)
        {
            var current = e.Item as DataSourceViewModel;

            if (current != null)
            {
                // Only Ready, ScanAbort, Scanning and FolderNotFound pass; items that are not a
                // DataSourceViewModel keep Accepted at its default of true.
                e.Accepted = current.State == DataSourceState.Ready
                || current.State == DataSourceState.ScanAbort 
                || current.State == DataSourceState.Scanning 
                || current.State == DataSourceState.FolderNotFound;
            }
        }

        private void ValidationBaseValueChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing runs while Images or its items are null; every item must be a
            // ScanImageViewModel, since the cast is direct.
            if (Images?.Items != null)
            {
                foreach (var item in Images.Items)
                {
                    ((ScanImageViewModel)item).TriggerValidation();
                }
            }
        }
    }
}
