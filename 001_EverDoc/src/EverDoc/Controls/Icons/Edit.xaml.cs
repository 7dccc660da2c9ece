/*
 * Code-behind for an edit icon control. It registers four dependency properties, Color,
 * MouseOverColor, Command and CommandParameter, each defaulting to null, and the constructor only
 * loads the markup through InitializeComponent. Nothing in this code reads these values or runs
 * the command, so any use of them comes from that markup.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using UserControl = System.Windows.Controls.UserControl;

namespace Everdoc.Controls.Icons
{
    /// <summary>
    /// Interaktionslogik für Edit.xaml
    /// </summary>
    public partial class Edit : UserControl
    {
        /// <summary>
        /// Both brushes are plain storage with no change callback, so a new value has effect only
        /// through bindings on it.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
           DependencyProperty.Register("Color", typeof(Brush), typeof(Edit),
           new UIPropertyMetadata(null));

        public static readonly DependencyProperty MouseOverColorProperty =
           DependencyProperty.Register("MouseOverColor", typeof(Brush), typeof(Edit),
           new UIPropertyMetadata(null));

        public static readonly DependencyProperty CommandProperty =
           DependencyProperty.Register("Command", typeof(ICommand), typeof(Edit),
           new UIPropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty =
           DependencyProperty.Register("CommandParameter", typeof(object), typeof(Edit),
           new UIPropertyMetadata(null));

        /// <summary>
        /// Browsable and Category list each property under Common in a designer's property grid.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public Brush MouseOverColor
        {
            get { return (Brush)GetValue(MouseOverColorProperty); }
            set { SetValue(MouseOverColorProperty, value); }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public ICommand Command
        {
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

        public Edit()
        {
            InitializeComponent();
        }
    }
}
