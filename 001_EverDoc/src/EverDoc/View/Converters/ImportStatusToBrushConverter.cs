using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using EverDoc.Helpers;

namespace EverDoc.View.Converters
{
    /// <summary>
    /// Converter for import status.
    /// </summary>
    public sealed class ImportStatusToBrushConverter : IValueConverter
    {
        private FrameworkElement _fe;

        /// <summary>
        /// A single element is created on first use only to reach FindResource, which searches
        /// application resources, not a particular control's.
        /// </summary>
        private FrameworkElement Fe => _fe ?? (_fe = new FrameworkElement());

        /// <summary>
        /// Converts the import status into the brush.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        /// <returns>Object.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws when the value is null or not an ImportStatus, so the binding must
            // supply that enum.
            var status = (ImportStatus) value;
            switch (status)
            {
                case ImportStatus.Success:
                    return Brushes.LimeGreen;
                case ImportStatus.AlreadyExists:
                    return Brushes.Goldenrod;
                // Every status other than Success and AlreadyExists takes the themed brush named
                // "EverDocIgnoredImportStatus"; FindResource throws if no such resource exists.
                default:
                    return Fe.FindResource("EverDocIgnoredImportStatus");
            }
        }

        /// <summary>
        /// Converts back the import status.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        /// <returns>Object.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
