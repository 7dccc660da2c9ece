/*
 * Registers five dependency properties for PrinterDetail: Color, MouseOverColor and DisabledColor
 * as Brush, Command as ICommand, and CommandParameter as object. All five default to null and have
 * no callbacks. Their wrappers forward to GetValue and SetValue, and the constructor builds the
 * element from its compiled markup.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Everdoc.Images
{
    /// <summary>
    /// Interaction logic for PrinterDetail.xaml
    /// </summary>
    public partial class PrinterDetail
    {
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Brush), typeof(PrinterDetail), new UIPropertyMetadata(null));
        public static readonly DependencyProperty MouseOverColorProperty =
            DependencyProperty.Register("MouseOverColor", typeof(Brush), typeof(PrinterDetail), new UIPropertyMetadata(null));
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(PrinterDetail), new UIPropertyMetadata(null));
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(PrinterDetail), new UIPropertyMetadata(null));
        /// <summary>
        /// Because the default is null, DisabledColor reads as null on any instance where neither
        /// markup, a style nor a binding has set it.
        /// </summary>
        public static readonly DependencyProperty DisabledColorProperty =
            DependencyProperty.Register("DisabledColor", typeof(Brush), typeof(PrinterDetail), new UIPropertyMetadata(null));

        public PrinterDetail()
        {
            InitializeComponent();
        }
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public Brush Color
        {
            get { return (Brush) GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public Brush MouseOverColor
        {
            get { return (Brush) GetValue(MouseOverColorProperty); }
            set { SetValue(MouseOverColorProperty, value); }
        }
        /// <summary>
        /// The getter returns whatever the property system resolves, including a value from a style
        /// or binding, not only one assigned through this setter.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public Brush DisabledColor
        {
            get { return (Brush) GetValue(DisabledColorProperty); }
            set { SetValue(DisabledColorProperty, value); }
        }
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public ICommand Command
        {
            get { return (ICommand) GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public object CommandParameter
        {
            // There is no type check beyond object, so any value, including null, is accepted and
            // returned unchanged.
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
    }
}
