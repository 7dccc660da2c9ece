/*
 * Code-behind for a WPF user control whose markup InitializeComponent loads. It exposes two Brush
 * dependency properties with null defaults for XAML, styles or bindings to set. Their wrappers
 * only forward to GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Everdoc.Images
{
    public partial class Paper : UserControl
    {
        /// <summary>
        /// Bindings reach this property by the string "Color", so the name must match the wrapper.
        /// A null default leaves it unset, and a second registration of the name on Paper throws.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Brush), typeof(Paper), new UIPropertyMetadata(null));

        public static readonly DependencyProperty MouseOverColorProperty = DependencyProperty.Register("MouseOverColor", typeof(Brush), typeof(Paper), new UIPropertyMetadata(null));

        public Paper()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Appears under Common in the designer. The accessors only forward, because WPF can set
        /// the value directly without calling them.
        /// </summary>
        [System.ComponentModel.Browsable(true), System.ComponentModel.Category("Common")]
        public Brush Color
        {
            get
            {
                return (Brush)this.GetValue(ColorProperty);
            }
            set
            {
                this.SetValue(ColorProperty, value);
            }
        }

        [System.ComponentModel.Browsable(true), System.ComponentModel.Category("Common")]
        public Brush MouseOverColor
        {
            get
            {
                return (Brush)this.GetValue(MouseOverColorProperty);
            }
            set
            {
                this.SetValue(MouseOverColorProperty, value);
            }
        }
    }
}
