/*
 * Code-behind for a WPF user control; its constructor loads the markup with InitializeComponent.
 * Two Brush dependency properties, a command and a command parameter are registered with null
 * defaults for XAML, styles or bindings to set. Each CLR property just calls GetValue or SetValue,
 * and this class never reads the values itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Everdoc.Images
{
    /// <summary>
    /// Interaction logic for Info.xaml
    /// </summary>
    public partial class Info : UserControl
    {
        /// <summary>
        /// The name "Color" is what markup and bindings resolve, so it must stay equal to the
        /// wrapper's name. A duplicate registration of it on Info throws when the type initializes.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Brush), typeof(Info), new UIPropertyMetadata(null));

        public static readonly DependencyProperty MouseOverColorProperty = DependencyProperty.Register("MouseOverColor", typeof(Brush), typeof(Info), new UIPropertyMetadata(null));

        /// <summary>
        /// Null until something is assigned; this class never invokes the command.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(Info), new UIPropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(Info), new UIPropertyMetadata(null));

        public Info()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Placed under Common in the designer. The accessors are kept to bare forwarding, because
        /// WPF may set the dependency property directly.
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
