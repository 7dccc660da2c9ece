/*
 * Keeps one settings sidebar entry highlighted: the selected button's content StackPanel gets a
 * grey background (220, 220, 220) and the others turn transparent. Reset does this for every
 * button in MainStackPanel and selects the general settings entry; the click handler does it for
 * the clicked button among its siblings.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Everdoc.Models;
using TextBlock = System.Windows.Controls.TextBlock;

namespace Everdoc.Controls.Sidebar
{
    ///<summary>
    /// daSettingsSidebar
    ///</summary>
    public partial class daSettingsSidebar
    {
        #region Constructor

        public daSettingsSidebar()
        {
            InitializeComponent();
        }

        #endregion

        public void Reset()
        {
            foreach (Button button in MainStackPanel.Children.OfType<Button>())
            {
                ((StackPanel)button.Content).Background = new SolidColorBrush(Colors.Transparent);
            }
            StackPanelGeneralSettings.Background = new SolidColorBrush(Color.FromRgb(220, 220, 220));
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = (Button) sender;

                var parentPanel = (StackPanel) button.Parent;

                // Clearing every sibling first leaves only the clicked entry grey; a
                // non-StackPanel Content or Parent throws InvalidCastException, which the catch
                // logs.
                foreach (Button siblingButton in parentPanel.Children.OfType<Button>())
                {
                    ((StackPanel)siblingButton.Content).Background = new SolidColorBrush(Colors.Transparent);
                }

                ((StackPanel)button.Content).Background = new SolidColorBrush(Color.FromRgb(220, 220, 220));
                // This handler runs on the UI thread, so the window stalls for 150 ms.
                Thread.Sleep(150);
            }
            catch (Exception ex)
            {
                AbSettings.G.log(ex);
            }
        }
    }
}
