/*
 * Wizard screen for choosing a printer from a combo box; when it is shown with nothing selected,
 * Next is disabled.
 */
using AbWizard.Screens;
using EverDocEnvironment;
using System.Windows;
using System.Windows.Controls;

namespace EverDoc.Wizard.Screens
{
    /// <summary>
    /// Interaction logic for Printer.xaml
    /// </summary>
    public partial class Printer : UserControl, IScreen
    {
        public Button ButtonNext { get; set; }

        public Button ButtonPrevious { get; set; }

        public Printer()
        {
            InitializeComponent();
        }

        public void LeaveScreen()
        {
        }

        public void ShowScreen()
        {
            // SelectedIndex -1 means no item is chosen. This method never re-enables Next; with a
            // selection it leaves the button as it was.
            if (PrinterComboBox.SelectedIndex == -1)
            {
                ButtonNext.IsEnabled = false;
            }
        }
    }
}
