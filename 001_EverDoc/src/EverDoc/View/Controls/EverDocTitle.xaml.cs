using System.Windows.Controls;

namespace EverDoc.View.Controls
{
    /// <summary>
    /// Interaction logic for EverDocTitle.xaml
    /// </summary>
    public partial class EverDocTitle : UserControl
    {
        public EverDocTitle()
        {
            // InitializeComponent loads the XAML layout; without it the control renders empty.
            InitializeComponent();
        }
    }
}
