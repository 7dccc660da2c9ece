/*
 * Serves the static data source settings: three handlers each pass a fixed web address to
 * Process.Start when their sign-up link is clicked, and two handlers show or collapse an
 * explanation popup on mouse events.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace EverDoc.View.Controls.Content
{
    public partial class SettingsStaticDataSourcesContent
    {
        public SettingsStaticDataSourcesContent()
        {
            InitializeComponent();
        }

        private void DropboxSignUpLink_OnClick(object sender, MouseButtonEventArgs e)
        {
            // Each link handler ignores its event arguments, so whatever mouse event it is wired
            // to opens the page.
            Process.Start("https://www.dropbox.com/register");
        }

        private void GoogleDriveSignUpLink_OnClick(object sender, MouseButtonEventArgs e)
        {
            Process.Start("https://drive.google.com/");
        }

        private void OneDriveSignUpLink_OnClick(object sender, MouseButtonEventArgs e)
        {
            Process.Start("https://onedrive.live.com/");
        }

        private void Explanation_OnMouseEnter(object sender, MouseEventArgs e)
        {
            ExplanationPopup.Visibility = Visibility.Visible;
        }

        private void Explanation_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Collapsed removes the popup from layout as well as from view.
            ExplanationPopup.Visibility = Visibility.Collapsed;
        }
    }
}
