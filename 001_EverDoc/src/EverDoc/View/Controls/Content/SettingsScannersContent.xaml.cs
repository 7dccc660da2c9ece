using System.Windows;
using EverDoc.ViewModel.ViewModels.Scan;

namespace EverDoc.View.Controls.Content
{
    /// <summary>
    /// Settings page "scanners": the WIA and TWAIN scanners with favourites and a test scan.
    /// </summary>
    public partial class SettingsScannersContent
    {
        public SettingsScannersContent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The scanners are listed when the page is first shown; the scan dialogs need the
        /// window that holds it.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is SettingsScannersViewModel viewModel)
            {
                viewModel.LoadedCommand.Execute(Window.GetWindow(this));
            }
        }
    }
}
