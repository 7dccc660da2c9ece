using System.Windows;
using System.Windows.Controls;

using Everdoc.Utils.Constants;
using Everdoc.Utils.Environment;

namespace Everdoc.Controls.Content
{
    /// <summary>
    /// Interaction logic for daSettingsDataSourcesContent.xaml
    /// </summary>
    public partial class daSettingsDataSourcesContent : UserControl
    {

        #region Constructors

        /// <summary>
        /// Constructs Data Sources setting Ui content and initializes its components.
        /// </summary>
        public daSettingsDataSourcesContent()
        {
            // Right-clicking the document folder view never opens a context menu, because the
            // event is marked handled before it can open.
            InitializeComponent();

            ScrollViewerDocumentFolder.ContextMenuOpening += (sender, args) => args.Handled = true;
        }

        #endregion

    }
}
