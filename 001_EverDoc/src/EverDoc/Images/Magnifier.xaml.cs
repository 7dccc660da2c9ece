using System.Windows;
using System.Windows.Controls;

namespace Everdoc.Images {
    /// <summary>
    /// Логика взаимодействия для Magnifier.xaml
    /// </summary>
    public partial class Magnifier : UserControl {
        /// <summary>
        /// Loads the markup. This icon exposes no colour or command properties.
        /// </summary>
        public Magnifier()
        {
            InitializeComponent();
        }
    }
}
