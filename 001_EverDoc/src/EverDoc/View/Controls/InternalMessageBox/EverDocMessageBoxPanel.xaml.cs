/*
 * Hosts in-app message boxes; Panel exposes the inner grid so boxes can be added to it and removed
 * from it.
 */
using System.Windows.Controls;

namespace EverDoc.View.Controls.InternalMessageBox
{
    /// <summary>
    /// Interaktionslogik für EverDocMessageBoxPanel.xaml
    /// </summary>
    public partial class EverDocMessageBoxPanel : UserControl
    {
        public Grid Panel => panelGrid;
        public EverDocMessageBoxPanel()
		{
            InitializeComponent();
		}
	}
}
