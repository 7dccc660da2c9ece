/*
 * Adds four bindable properties to a markup-backed WPF class: the brushes Color and
 * MouseOverColor, plus a Command and its CommandParameter. Each one is registered as a dependency
 * property owned by Language, with a null default and no callbacks. Each CLR wrapper only forwards
 * to GetValue or SetValue, so reading or writing a property has no side effects.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Everdoc.Images
{
    /// <summary>
    /// Interaction logic for Language.xaml
    /// </summary>
    public partial class Language
    {
        /// <summary>
        /// Registration is keyed by owner type, so other classes can reuse the name Color.
        /// Registering the same name twice for one owner throws, so a copied field must have its
        /// typeof changed.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Brush), typeof(Language), new UIPropertyMetadata(null));
        public static readonly DependencyProperty MouseOverColorProperty =
            DependencyProperty.Register("MouseOverColor", typeof(Brush), typeof(Language), new UIPropertyMetadata(null));
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(Language), new UIPropertyMetadata(null));
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(Language), new UIPropertyMetadata(null));

        public Language()
        {
            InitializeComponent();
        }
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public Brush Color
        {
            // This cast cannot fail, because the property was registered as Brush and therefore
            // holds only a Brush or the null default.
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
