using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace EverDoc.View.Converters
{
    /// <summary>
    /// Converter for multi-value bool to visibility converter.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public sealed class MultiBoolToVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Convert the multivalue bool via custom logic to the visibility.
        /// </summary>
        /// <param name="values">Values.</param>
        /// <param name="targetType">Target (Visibility) type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture info.</param>
        /// <returns>Visibility.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values.Select((value) => value is bool && (bool)value).Any((value) => value) ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Convert back.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetTypes">Target types.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture info.</param>
        /// <returns>Object.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
