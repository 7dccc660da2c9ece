/*
 * A DependencyObject holding a scan file format and a DataSourceViewModel as dependency
 * properties, so both can be set by data binding in XAML. Neither property has a change callback,
 * so no code runs when a value changes, and readers see the current value when they ask.
 */
using System.Windows;
using System.Windows.Controls;
using Everdoc.ViewModels;

namespace Everdoc.Controls.ValidationRules
{
    public class FileNameValidationRuleWrapper : DependencyObject
    {
        /// <summary>
        /// With no default given, Extension starts at the enum's zero value, and
        /// DataSourceViewModel starts at null.
        /// </summary>
        public static readonly DependencyProperty ExtensionProperty =
             DependencyProperty.Register(
                                            "Extension",
                                            typeof(EverDocOfficeEnv.Enums.ScanFileFormat),
                                            typeof(FileNameValidationRuleWrapper),
                                            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public EverDocOfficeEnv.Enums.ScanFileFormat Extension
        {
            get { return (EverDocOfficeEnv.Enums.ScanFileFormat)GetValue(ExtensionProperty); }
            set { SetValue(ExtensionProperty, value); }
        }

        public static readonly DependencyProperty DataSourceViewModelProperty =
             DependencyProperty.Register(
                                            "DataSourceViewModel",
                                            typeof(DataSourceViewModel),
                                            typeof(FileNameValidationRuleWrapper),
                                            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public DataSourceViewModel DataSourceViewModel
        {
            get { return (DataSourceViewModel)GetValue(DataSourceViewModelProperty); }
            set { SetValue(DataSourceViewModelProperty, value); }
        }
    }
}
