/*
 * Code-behind for a WPF user control with a single Visibility dependency property, NotInstalled,
 * which is set from XAML or bindings through a wrapper that only calls GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace Everdoc.Images
{
    public partial class NoExcel : UserControl
    {
        /// <summary>
        /// Defaults to Visibility.Visible, so readers get Visible until a caller assigns Hidden or
        /// Collapsed.
        /// </summary>
        public static readonly DependencyProperty NotInstalledProperty = DependencyProperty.Register("NotInstalled", typeof(Visibility), typeof(NoExcel), new UIPropertyMetadata(Visibility.Visible));

        public NoExcel()
        {
            InitializeComponent();
        }

        [System.ComponentModel.Browsable(true), System.ComponentModel.Category("Common")]
        public Visibility NotInstalled
        {
            get
            {
                return (Visibility)this.GetValue(NotInstalledProperty);
            }
            set
            {
                this.SetValue(NotInstalledProperty, value);
            }
        }
    }
}
