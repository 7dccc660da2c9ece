/*
 * Code-behind for a WPF user control whose markup InitializeComponent loads. It offers three Brush
 * dependency properties plus an ICommand and its parameter, for XAML, styles or bindings to fill
 * in. Each value lives in the dependency property system, and its CLR property is a thin
 * pass-through to GetValue and SetValue. This class never reads the values itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Everdoc.Images
{
    /// <summary>
    /// Interaction logic for ArrowRight.xaml
    /// </summary>
    public partial class ArrowRight : UserControl
    {
        /// <summary>
        /// The registered name must match the wrapper name "Color", since markup and binding paths
        /// resolve the property by that string. With a null default, reading it before anything is
        /// assigned returns null, and the cast in the getter passes null through. A second
        /// registration of this name on ArrowRight would throw when the type initializes.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Brush), typeof(ArrowRight), new UIPropertyMetadata(null));

        public static readonly DependencyProperty MouseOverColorProperty = DependencyProperty.Register("MouseOverColor", typeof(Brush), typeof(ArrowRight), new UIPropertyMetadata(null));

        public static readonly DependencyProperty DisabledColorProperty = DependencyProperty.Register("DisabledColor", typeof(Brush), typeof(ArrowRight), new UIPropertyMetadata(null));

        /// <summary>
        /// A null default means no command until one is bound or set; this class never invokes it.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ArrowRight), new UIPropertyMetadata(null));

        /// <summary>
        /// Stored as object, so it accepts any value and needs no cast when read.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ArrowRight), new UIPropertyMetadata(null));

        public ArrowRight()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Browsable and Category list the property in the designer under Common. Extra logic here
        /// would be skipped whenever WPF sets the value through SetValue directly, as XAML and
        /// bindings may do, so the accessors only forward.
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

        [System.ComponentModel.Browsable(true), System.ComponentModel.Category("Common")]
        public Brush DisabledColor
        {
            get
            {
                return (Brush)this.GetValue(DisabledColorProperty);
            }
            set
            {
                this.SetValue(DisabledColorProperty, value);
            }
        }

        [System.ComponentModel.Browsable(true), System.ComponentModel.Category("Common")]
        public ICommand Command
        {
            get
            {
                return (ICommand)this.GetValue(CommandProperty);
            }
            set
            {
                this.SetValue(CommandProperty, value);
            }
        }

        [System.ComponentModel.Browsable(true), System.ComponentModel.Category("Common")]
        public object CommandParameter
        {
            get
            {
                return this.GetValue(CommandParameterProperty);
            }
            set
            {
                this.SetValue(CommandParameterProperty, value);
            }
        }
    }
}
