/*
 * A WPF user control that loads its markup and registers four dependency properties a host can set
 * or bind: Command with its CommandParameter, and the brushes Color and MouseOverColor. Each
 * property defaults to null, and the code-behind holds the values without acting on them.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Everdoc.Images
{
    /// <summary>
    /// Логика взаимодействия для Settings.xaml
    /// </summary>
    public partial class Settings : UserControl
    {
        public Settings()
        {
            InitializeComponent();
        }

        #region Dependency properties

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(Settings), new UIPropertyMetadata(null));

        /// <summary>
        /// Typed as object so that any value, including null, can travel with the command; the
        /// getter returns it without a cast.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(Settings), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Brush), typeof(Settings), new UIPropertyMetadata(null));


        public static readonly DependencyProperty MouseOverColorProperty =
            DependencyProperty.Register("MouseOverColor", typeof(Brush), typeof(Settings), new UIPropertyMetadata(null));



        /// <summary>
        /// Browsable and Category list this property under the Common group in the designer's
        /// property grid.
        /// </summary>
        [Browsable(true)]
        [Category("Common")]
        public Brush MouseOverColor {
            get { return (Brush)GetValue(MouseOverColorProperty); }
            set { SetValue(MouseOverColorProperty, value); }
        }

        /// <summary>
        /// The accessors only forward to GetValue and SetValue; WPF bindings and XAML set the
        /// dependency property directly, so any logic added here would be skipped.
        /// </summary>
        [Browsable(true)]
        [Category("Common")]
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        [Browsable(true)]
        [Category("Common")]
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        [Browsable(true)]
        [Category("Common")]
        public Brush Color {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
        #endregion
    }
}
