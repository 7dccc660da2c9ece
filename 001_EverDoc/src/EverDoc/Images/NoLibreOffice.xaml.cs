/*
 * A WPF user control that loads its markup and exposes a single Visibility dependency property,
 * NotInstalled, which a host can set or bind.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Everdoc.Images {
    /// <summary>
    /// Логика взаимодействия для NoLibreOffice.xaml
    /// </summary>
    public partial class NoLibreOffice : UserControl {
        public NoLibreOffice()
        {
            InitializeComponent();
        }

        #region Dependency properties

        /// <summary>
        /// The default is Visibility.Visible, so the property reads Visible until a host assigns
        /// Collapsed or Hidden.
        /// </summary>
        public static readonly DependencyProperty NotInstalledProperty =
            DependencyProperty.Register("NotInstalled", typeof(Visibility), typeof(NoLibreOffice), new UIPropertyMetadata(Visibility.Visible));

        [Browsable(true)]
        [Category("Common")]
        public Visibility NotInstalled
        {
            get { return (Visibility)GetValue(NotInstalledProperty); }
            set { SetValue(NotInstalledProperty, value); }
        }
        #endregion
    }
}
