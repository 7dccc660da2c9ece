/*
 * Code-behind for a file-name message box panel; it only loads its markup and sets no data
 * context.
 */
using System.Windows.Controls;

namespace EverDoc.View.Controls.InternalMessageBox
{
    /// <summary>
    /// Interaktionslogik für FileNameMessageBoxPanel.xaml
    /// </summary>
    public partial class FileNameMessageBoxPanel : UserControl
    {
        public FileNameMessageBoxPanel()
        {
            InitializeComponent();
        }
    }
}
