/*
 * A WPF user control that loads its markup and registers two brush dependency properties, Color
 * and MouseOverColor, which hosts can set or bind; both start as null.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Everdoc.Images {
    /// <summary>
    /// Логика взаимодействия для SettingsFolder.xaml.
    /// </summary>
    public partial class SettingsFolder : UserControl {
        public SettingsFolder() {
            InitializeComponent();
        }

        #region Dependency properties

        /// <summary>
        /// Each field sits next to its wrapper, and its static initializer registers the property
        /// once per type; registering the same name for the same owner a second time would throw.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Brush), typeof(SettingsFolder), new UIPropertyMetadata(null));

        [Browsable(true)]
        [Category("Common")]
        public Brush Color {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public static readonly DependencyProperty MouseOverColorProperty =
            DependencyProperty.Register("MouseOverColor", typeof(Brush), typeof(SettingsFolder), new UIPropertyMetadata(null));

        [Browsable(true)]
        [Category("Common")]
        public Brush MouseOverColor {
            get { return (Brush)GetValue(MouseOverColorProperty); }
            set { SetValue(MouseOverColorProperty, value); }
        }
        #endregion
    }
}
