/*
 * Ties three checkboxes to the enabled state of the Dropbox, Skydrive and Google Drive data
 * sources held by EverdocEnvironment.Instance, and opens each service's sign-up page from its
 * link. The checked and unchecked events of a box both call one helper per service. That helper
 * reads the box's current value, sets the source's State and saves the source at once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Everdoc.Utils.Constants;
using Everdoc.Utils.Environment;
using Everdoc.Models;

namespace Everdoc.Controls.Content
{
    /// <summary>
    /// Interaction logic for daSettingsStaticDataSourcesContent.xaml
    /// </summary>
    public partial class daSettingsStaticDataSourcesContent : UserControl
    {

        #region Constructors

        /// <summary>
        /// Constructs Static Data Source Settings dialog content and initializes its components.
        /// </summary>
        public daSettingsStaticDataSourcesContent()
        {
            InitializeComponent();
        }

        #endregion

        #region Misc Methods

        private void DropboxButton_OnChecked(object sender, RoutedEventArgs e)
        {
            DropboxOnCheckChanged(sender);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            DropboxOnCheckChanged(sender);
        }

        /// <summary>
        /// The state is read from the sender instead of from which event fired, so one helper
        /// serves both events. The sender must be a CheckBox or the cast throws. Because of
        /// IsChecked == true, an indeterminate (null) value maps to Disabled.
        /// </summary>
        private void DropboxOnCheckChanged(object sender)
        {
            bool state = ((CheckBox) sender).IsChecked == true;
            EverdocEnvironment.Instance.DropboxDataSource.State = state ? DataSourceState.Enabled : DataSourceState.Disabled;
            // Saving here persists each toggle as soon as it happens.
            EverdocEnvironment.Instance.DropboxDataSource.Save();
        }

        /// <summary>
        /// Same mapping as DropboxOnCheckChanged, applied to SkydriveDataSource.
        /// </summary>
        private void SkydriveOnCheckChanged(object sender)
        {
            bool state = ((CheckBox)sender).IsChecked == true;
            EverdocEnvironment.Instance.SkydriveDataSource.State = state ? DataSourceState.Enabled : DataSourceState.Disabled;
            EverdocEnvironment.Instance.SkydriveDataSource.Save();
        }

        /// <summary>
        /// Same mapping as DropboxOnCheckChanged, applied to GoogleDriveDataSource.
        /// </summary>
        private void GoogleDriveOnCheckChanged(object sender)
        {
            bool state = ((CheckBox)sender).IsChecked == true;
            EverdocEnvironment.Instance.GoogleDriveDataSource.State = state ? DataSourceState.Enabled : DataSourceState.Disabled;
            EverdocEnvironment.Instance.GoogleDriveDataSource.Save();
        }

        private void SkydriveButton_OnChecked(object sender, RoutedEventArgs e)
        {
            SkydriveOnCheckChanged(sender);
        }

        private void SkydriveButton_UnChecked(object sender, RoutedEventArgs e)
        {
            SkydriveOnCheckChanged(sender);
        }

        private void DropboxSignUpLink_OnClick(object sender, MouseButtonEventArgs e)
        {
            // Process.Start with a web address hands it to the shell, which opens it in the
            // default browser.
            System.Diagnostics.Process.Start("https://www.dropbox.com/register");
        }

        private void SkydriveSignUpLink_OnClick(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("https://onedrive.live.com/");
        }

        private void GoogleDriveButton_OnChecked(object sender, RoutedEventArgs e)
        {
            GoogleDriveOnCheckChanged(sender);
        }

        private void GoogleDriveButton_Unchecked(object sender, RoutedEventArgs e)
        {
            GoogleDriveOnCheckChanged(sender);
        }

        private void GoogleDriveSignUpLink_OnClick(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("https://drive.google.com/");
        }

        #endregion

    }
}
