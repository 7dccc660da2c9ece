/*
 * Defines a user control that carries two brushes (Color and MouseOverColor) and two strings
 * (Title and Description) as dependency properties, so markup can set, style or bind them. The
 * code-behind only stores these values and adds no logic beyond InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EverDoc.View.Controls.AbControls;

/// <summary>
/// Interaction logic for Explanation.xaml
/// </summary>
public partial class Explanation : UserControl
{
    public Explanation()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// Registered with a null default and no change callback, so an unset Color reads as null. The
    /// CLR wrapper below only forwards to GetValue and SetValue, and bindings and styles call those
    /// directly.
    /// </summary>
    public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
        name: nameof(Color),
        propertyType: typeof(Brush),
        ownerType: typeof(Explanation),
        typeMetadata: new UIPropertyMetadata(null));

    /// <summary>
    /// Browsable and Category make the property show up in a designer's property grid under Common.
    /// The other three properties repeat this.
    /// </summary>
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.Category("Common")]
    public Brush Color
    {
        get { return (Brush)GetValue(ColorProperty); }
        set { SetValue(ColorProperty, value); }
    }

    /// <summary>
    /// Follows the same pattern as Color: an independent Brush that defaults to null.
    /// </summary>
    public static readonly DependencyProperty MouseOverColorProperty = DependencyProperty.Register(
        name: nameof(MouseOverColor),
        propertyType: typeof(Brush),
        ownerType: typeof(Explanation),
        typeMetadata: new UIPropertyMetadata(null));
    
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.Category("Common")]
    public Brush MouseOverColor
    {
        get { return (Brush)GetValue(MouseOverColorProperty); }
        set { SetValue(MouseOverColorProperty, value); }
    }
    
    /// <summary>
    /// Title and Description are string properties that default to null rather than an empty
    /// string.
    /// </summary>
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        name: nameof(Title),
        propertyType: typeof(string),
        ownerType: typeof(Explanation),
        typeMetadata: new UIPropertyMetadata(null));
    
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.Category("Common")]
    public string Title
    {
        get { return (string)GetValue(TitleProperty); }
        set { SetValue(TitleProperty, value); }
    }
    
    public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
        name: nameof(Description),
        propertyType: typeof(string),
        ownerType: typeof(Explanation),
        typeMetadata: new UIPropertyMetadata(null));
    
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.Category("Common")]
    public string Description
    {
        get { return (string)GetValue(DescriptionProperty); }
        set { SetValue(DescriptionProperty, value); }
    }
}
