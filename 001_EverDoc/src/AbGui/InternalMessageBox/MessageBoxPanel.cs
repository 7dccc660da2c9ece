/*
 * Hosts the shared grid that IMessageBox adds its boxes to; Panel exposes that grid so the boxes
 * can be added, removed and counted.
 */
using System.Windows.Controls;

namespace AbGui.InternalMessageBox
{
    /// <summary>
    /// Interaction logic for MessageBoxPanel.xaml
    /// </summary>
    public partial class MessageBoxPanel
    {
        #region Constructor

        public MessageBoxPanel()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        public Grid Panel
        {
            get
            {
                return panelGrid;
            }
        }

        #endregion
    }
}
