using System.Windows;
using System.Windows.Controls;

namespace Everdoc.Images
{
    /// <summary>
    /// Interaction logic for EverDoc.xaml
    /// </summary>
    public partial class EverDoc : UserControl
    {
        /// <summary>
        /// Logo control with no properties of its own. All of its content comes from the XAML.
        /// </summary>
        public EverDoc()
        {
            InitializeComponent();
        }
    }
}
