/*
 * A WPF user control whose code-behind loads its markup and registers two brush-typed dependency
 * properties, Color and MouseOverColor, so that a hosting view can set or bind them; both stay
 * null until a host assigns them.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Everdoc.Images {
    /// <summary>
    /// Логика взаимодействия для ArrowBack.xaml
    /// </summary>
    public partial class ArrowBack : UserControl {
        public ArrowBack()
        {
            InitializeComponent();
        }

        #region Dependency properties

        /// <summary>
        /// Registered under the name "Color" with ArrowBack as owner; the null default leaves the
        /// control with no brush until a host supplies one.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Brush), typeof(ArrowBack), new UIPropertyMetadata(null));


        public static readonly DependencyProperty MouseOverColorProperty =
            DependencyProperty.Register("MouseOverColor", typeof(Brush), typeof(ArrowBack), new UIPropertyMetadata(null));




        [Browsable(true)]
        [Category("Common")]
        public Brush MouseOverColor {
            get { return (Brush)GetValue(MouseOverColorProperty); }
            set { SetValue(MouseOverColorProperty, value); }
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
