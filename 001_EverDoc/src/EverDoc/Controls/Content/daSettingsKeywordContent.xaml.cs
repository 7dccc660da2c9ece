/*
 * Sets up the keyword settings page and marks its scroll viewer's context menu requests handled,
 * so no context menu opens there.
 */
using System.Windows;
using System.Windows.Controls;
using Hoot.Content;

namespace Everdoc.Controls.Content
{
    /// <summary>
    /// Interaction logic for daSettingsKeywordContent.xaml
    /// </summary>
    public partial class daSettingsKeywordContent
    {
        public daSettingsKeywordContent()
        {
            InitializeComponent();
            ScrollViewerKeys.ContextMenuOpening += (sender, args) => args.Handled = true;
        }
    }
}
