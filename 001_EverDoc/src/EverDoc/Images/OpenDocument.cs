/*
 * Defines the bindable surface of OpenDocument: five dependency properties registered with
 * OpenDocument as owner and a default of null. Three are brushes (Color, MouseOverColor,
 * DisabledColor), and the other two are a Command and its CommandParameter. The wrappers only
 * relay to the property system, and the constructor loads the compiled markup.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Everdoc.Images
{
    /// <summary>
    /// Interaction logic for OpenDocument.xaml
    /// </summary>
    public partial class OpenDocument
    {
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Brush), typeof(OpenDocument), new UIPropertyMetadata(null));
        public static readonly DependencyProperty MouseOverColorProperty =
            DependencyProperty.Register("MouseOverColor", typeof(Brush), typeof(OpenDocument), new UIPropertyMetadata(null));
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(OpenDocument), new UIPropertyMetadata(null));
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(OpenDocument), new UIPropertyMetadata(null));
        /// <summary>
        /// DisabledColor is declared after CommandParameter, but registration order has no effect:
        /// each static registration runs once, when the type is first initialized.
        /// </summary>
        public static readonly DependencyProperty DisabledColorProperty =
            DependencyProperty.Register("DisabledColor", typeof(Brush), typeof(OpenDocument), new UIPropertyMetadata(null));

        public OpenDocument()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Browsable(true) and Category("Common") list this property in the designer's property
        /// grid under the Common group. They have no effect at run time.
        /// </summary>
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
            // The cast to ICommand is safe from type errors because the registration restricts the
            // stored value to ICommand or null.
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
    }
}
