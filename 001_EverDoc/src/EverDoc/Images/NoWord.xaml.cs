/*
 * A WPF user control that loads its markup and exposes one Visibility dependency property,
 * NotInstalled, for hosts to set or bind.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;


namespace Everdoc.Images {
    /// <summary>
    /// Логика взаимодействия для NoWord.xaml
    /// </summary>
    public partial class NoWord : UserControl {
        public NoWord() {
            InitializeComponent();
        }

        #region Dependency properties

        /// <summary>
        /// Defaults to Visibility.Visible, so reading the property returns Visible until something
        /// assigns another value.
        /// </summary>
        public static readonly DependencyProperty NotInstalledProperty =
            DependencyProperty.Register("NotInstalled", typeof(Visibility), typeof(NoWord), new UIPropertyMetadata(Visibility.Visible));

        [Browsable(true)]
        [Category("Common")]
        public Visibility NotInstalled {
            get { return (Visibility)GetValue(NotInstalledProperty); }
            set { SetValue(NotInstalledProperty, value); }
        }
        #endregion
    }
}
