/*
 * Backs a WPF tag filter entry with dependency properties for its brush, its checked state and the
 * Tag it represents, so its XAML can bind to them. The Tag constructor turns the tag's HTML colour
 * string into a solid brush and stores the tag; the parameterless constructor leaves all three
 * unset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using CheckBox = System.Windows.Controls.CheckBox;
using Everdoc.Models;
using Color = System.Windows.Media.Color;
using Brush = System.Windows.Media.Brush;

namespace Everdoc.Controls.Sidebar.Filter
{
    ///<summary>
    /// TagFilterControl
    ///</summary>
    public partial class TagFilterControl
    {
        #region Variables and properties

        /// <summary>
        /// Registered as TagColor, the same name as the wrapper property below, so bindings by that
        /// name reach it.
        /// </summary>
        public static DependencyProperty ColorProperty = DependencyProperty.Register("TagColor", typeof(Brush), typeof(TagFilterControl));

        public Brush TagColor
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public static DependencyProperty CheckedProperty = DependencyProperty.Register("Checked", typeof(Boolean), typeof(TagFilterControl));

        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }

        public static DependencyProperty UnderlyingObjectProperty = DependencyProperty.Register("UnderlyingObject", typeof(Tag), typeof(TagFilterControl));

        public Tag UnderlyingObject
        {
            get { return (Tag)GetValue(UnderlyingObjectProperty); }
            set { SetValue(UnderlyingObjectProperty, value); }
        }

        #endregion

        #region Constructor

        public TagFilterControl()
        {
            InitializeComponent();
        }

        public TagFilterControl(Tag tag)
        {
            InitializeComponent();

            // ColorTranslator parses the HTML form, e.g. "#FF8000" gives R=255, G=128, B=0;
            // FromRgb below drops any alpha, so the brush is always opaque.
            var col = ColorTranslator.FromHtml(tag.Color);

            SetValue(ColorProperty, new System.Windows.Media.SolidColorBrush(Color.FromRgb(col.R, col.G, col.B)));
            SetValue(UnderlyingObjectProperty, tag);       
        }   

        #endregion
    }
}
