/*
 * Code-behind for a WPF user control; its constructor loads the markup through
 * InitializeComponent. The class registers two Brush dependency properties, a command and a
 * command parameter, each defaulting to null. Values arrive from XAML, styles or bindings and are
 * stored in the dependency property system behind pass-through CLR wrappers. The class itself
 * never reads them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Everdoc.Images
{
    /// <summary>
    /// Interaction logic for DeleteDocument.xaml
    /// </summary>
    public partial class DeleteDocument : UserControl
    {
        /// <summary>
        /// The string "Color" is how markup and binding paths reach this property, so it must match
        /// the wrapper name. The owner type must be DeleteDocument, because a second registration
        /// of the same name on one owner throws at type initialization.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Brush), typeof(DeleteDocument), new UIPropertyMetadata(null));

        public static readonly DependencyProperty MouseOverColorProperty = DependencyProperty.Register("MouseOverColor", typeof(Brush), typeof(DeleteDocument), new UIPropertyMetadata(null));

        /// <summary>
        /// Typed ICommand with a null default; nothing in this class invokes it.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(DeleteDocument), new UIPropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(DeleteDocument), new UIPropertyMetadata(null));

        public DeleteDocument()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Browsable and Category put the property under Common in the designer. Keep the accessors
        /// as bare GetValue and SetValue calls, since WPF may set the value directly and skip them.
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
