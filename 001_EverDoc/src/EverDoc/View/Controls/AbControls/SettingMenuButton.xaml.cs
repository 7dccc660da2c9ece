/*
 * Two WPF controls for a settings menu: SettingMenuButton exposes Image and Title as dependency
 * properties, and SettingMenuRadioButton extends RadioButton with an Icon property, so markup can
 * bind or style these values.
 */
using System.Windows;
using System.Windows.Controls;

namespace EverDoc.View.Controls.AbControls
{
    public partial class SettingMenuButton
    {
        /// <summary>
        /// Image defaults to null and Title to an empty string; the registered names must match the
        /// property wrappers below for bindings to resolve.
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(object), typeof(SettingMenuButton), new UIPropertyMetadata(null));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(SettingMenuButton),new UIPropertyMetadata(""));
        
        public SettingMenuButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Browsable and Category list the property under Common in the designer's property grid.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public object Image
        {
            get => GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public string Title
        {
            get => (string) GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
    }

    public class SettingMenuRadioButton : RadioButton
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(object), typeof(SettingMenuRadioButton), new UIPropertyMetadata(null));

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Common")]
        public object Icon
        {
            get => GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }
    }
}
