/*
 * A WPF user control that loads its markup and registers three dependency properties for hosts to
 * set or bind: a Command and two brushes, Color and MouseOverColor. The code-behind only stores
 * these values; it neither executes the command nor picks a brush itself.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Everdoc.Images {
    /// <summary>
    /// Логика взаимодействия для Scanner.xaml
    /// </summary>
    public partial class Scanner : UserControl {
        public Scanner()
        {
            InitializeComponent();
        }

        #region Dependency properties

        /// <summary>
        /// The string passed to Register must match the wrapper property's name, or XAML and
        /// bindings will not resolve it.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(Scanner), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Brush), typeof(Scanner), new UIPropertyMetadata(null));


        public static readonly DependencyProperty MouseOverColorProperty =
            DependencyProperty.Register("MouseOverColor", typeof(Brush), typeof(Scanner), new UIPropertyMetadata(null));



        [Browsable(true)]
        [Category("Common")]
        public Brush MouseOverColor {
            get { return (Brush)GetValue(MouseOverColorProperty); }
            set { SetValue(MouseOverColorProperty, value); }
        }

        /// <summary>
        /// Like the other wrappers, this one only forwards to GetValue and SetValue, because WPF
        /// bindings set the dependency property directly and skip this accessor.
        /// </summary>
        [Browsable(true)]
        [Category("Common")]
        public ICommand Command {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        [Browsable(true)]
        [Category("Common")]
        public Brush Color {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
        #endregion
    }
}
