// Stand-in for Ookii.Dialogs.Wpf.VistaFolderBrowserDialog (Ookii.Dialogs, not served): asks the user
// for a folder through the framework's own folder browser.
using System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public bool ShowNewFolderButton { get; set; } = true;

        /// <summary>The folder shown first, and after ShowDialog the folder the user chose.</summary>
        public string SelectedPath { get; set; }

        /// <summary>True when the user chose a folder, false when the dialog was cancelled.</summary>
        public bool? ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.ShowNewFolderButton = ShowNewFolderButton;
                if (!string.IsNullOrEmpty(SelectedPath))
                {
                    dialog.SelectedPath = SelectedPath;
                }

                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }

                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
