/*
 * Code-behind for a WPF user control whose markup is loaded by InitializeComponent. It exposes
 * three Brush dependency properties and an ICommand with an object parameter, which callers set
 * from XAML, styles or bindings. Each property is registered once on the type and reached through
 * a CLR wrapper that only forwards to GetValue and SetValue. Nothing in this class reads the
 * values itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Everdoc.Images
{
    /// <summary>
    /// Interaction logic for ArrowLeft.xaml
    /// </summary>
    public partial class ArrowLeft : UserControl
    {
        /// <summary>
        /// Registered under the same string as its wrapper property, because XAML and bindings find
        /// it by that name. The null default leaves the brush unset until a caller assigns one.
        /// Registering the same name twice for the same owner type throws during type
        /// initialization, so each copied registration needs its own owner type.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Brush), typeof(ArrowLeft), new UIPropertyMetadata(null));

        public static readonly DependencyProperty MouseOverColorProperty = DependencyProperty.Register("MouseOverColor", typeof(Brush), typeof(ArrowLeft), new UIPropertyMetadata(null));

        public static readonly DependencyProperty DisabledColorProperty = DependencyProperty.Register("DisabledColor", typeof(Brush), typeof(ArrowLeft), new UIPropertyMetadata(null));

        /// <summary>
        /// Held as a plain ICommand with a null default; no code in this class calls Execute or
        /// CanExecute on it.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ArrowLeft), new UIPropertyMetadata(null));

        /// <summary>
        /// Typed as object, so any value, including null, can be stored and the getter needs no
        /// cast.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ArrowLeft), new UIPropertyMetadata(null));

        public ArrowLeft()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Browsable and Category put the property in the designer's property grid under Common.
        /// The accessors must do nothing but forward, because WPF's XAML loader and bindings may
        /// set the dependency property directly and bypass this wrapper.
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
