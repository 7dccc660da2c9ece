/*
 * Registers five null-default dependency properties on OCR: three brushes (Color, MouseOverColor,
 * DisabledColor), a Command and a CommandParameter. Each registration names OCR as owner, so these
 * properties stay separate from same-named ones on other classes. The wrappers forward to GetValue
 * or SetValue, and the constructor loads the compiled markup.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Everdoc.Images
{
    /// <summary>
    /// Interaction logic for OCR.xaml
    /// </summary>
    public partial class OCR
    {
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Brush), typeof(OCR), new UIPropertyMetadata(null));
        public static readonly DependencyProperty MouseOverColorProperty =
            DependencyProperty.Register("MouseOverColor", typeof(Brush), typeof(OCR), new UIPropertyMetadata(null));
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(OCR), new UIPropertyMetadata(null));
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(OCR), new UIPropertyMetadata(null));
        /// <summary>
        /// DisabledColor is registered with no change or coercion callback, so setting it only
        /// stores the value and notifies any bindings or triggers that observe it.
        /// </summary>
        public static readonly DependencyProperty DisabledColorProperty =
            DependencyProperty.Register("DisabledColor", typeof(Brush), typeof(OCR), new UIPropertyMetadata(null));

        public OCR()
        {
            // This call must stay first in the constructor, because the content built from markup
            // is only available after it runs.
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
            // CommandParameter is typed object, so GetValue needs no cast here, and any value,
            // including null, can be stored.
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

    }
}
