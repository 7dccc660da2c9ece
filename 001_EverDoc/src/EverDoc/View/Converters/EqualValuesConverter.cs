using System;
using System.Globalization;
using System.Windows.Data;

namespace EverDoc.View.Converters
{
    /// <summary>
    /// True when all bound values are equal, e.g. a settings menu entry's page and the page shown.
    /// </summary>
    public sealed class EqualValuesConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            Array.TrueForAll(values, value => Equals(value, values[0]));

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
