// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit, not served): a text box that can carry a
// hint text and a date picker, reachable from XAML under the toolkit's xmlns URI.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>A TextBox with a hint text for when it is empty.</summary>
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register(nameof(Watermark), typeof(object), typeof(WatermarkTextBox));

        public object Watermark
        {
            get => GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }
    }

    /// <summary>A picker for a date, over the framework's DatePicker.</summary>
    public class DateTimePicker : DatePicker
    {
    }
}
