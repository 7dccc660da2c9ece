/*
 * Exposes four dependency properties on OpenFolder: Color, MouseOverColor, Command and
 * CommandParameter. All four are registered once per type with a null default and OpenFolder as
 * owner. The constructor runs InitializeComponent to build the markup, and each property wrapper
 * passes straight through to GetValue or SetValue.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Everdoc.Images
{
    /// <summary>
    /// Interaction logic for OpenFolder.xaml
    /// </summary>
    public partial class OpenFolder
    {
        /// <summary>
        /// The registration is shared by every OpenFolder instance, while each instance keeps its
        /// own stored value.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Brush), typeof(OpenFolder), new UIPropertyMetadata(null));
        public static readonly DependencyProperty MouseOverColorProperty =
            DependencyProperty.Register("MouseOverColor", typeof(Brush), typeof(OpenFolder), new UIPropertyMetadata(null));
        /// <summary>
        /// These members only store the command; nothing here calls its Execute or CanExecute.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(OpenFolder), new UIPropertyMetadata(null));
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(OpenFolder), new UIPropertyMetadata(null));

        public OpenFolder()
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
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
    }
}
