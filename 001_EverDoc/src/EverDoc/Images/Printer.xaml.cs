using System.Windows;
using System.Windows.Controls;

namespace Everdoc.Images {
    /// <summary>
    /// Логика взаимодействия для Printer.xaml
    /// </summary>
    public partial class Printer : UserControl {
        /// <summary>
        /// Loads the markup. This icon exposes no colour or command properties.
        /// </summary>
        public Printer()
        {
            InitializeComponent();
        }
    }
}
