/*
 * Wizard screen with no input of its own; showing it always enables the Next button so the user
 * can move on.
 */
using AbWizard.Screens;
using System.Windows.Controls;

namespace EverDoc.Wizard.Screens
{
    /// <summary>
    /// Interaction logic for Introduction.xaml
    /// </summary>
    public partial class Introduction : UserControl, IScreen
    {
        public Introduction()
        {
            InitializeComponent();
        }

        public Button ButtonNext { get; set; }

        public Button ButtonPrevious { get; set; }

        public void LeaveScreen()
        {
        }

        public void ShowScreen()
        {
            // ButtonNext is set from outside, so it must be assigned before ShowScreen runs.
            ButtonNext.IsEnabled = true;
        }
    }
}
