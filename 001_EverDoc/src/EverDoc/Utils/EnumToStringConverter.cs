/*
 * Shows the member name of any enum value in a one-way binding, and falls back to an empty string
 * when no name can be found.
 */
using System;
using System.Windows.Data;
using Everdoc.Models;

namespace Everdoc.Utils
{
    public sealed class EnumToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A null value fails at GetType and a non-enum value makes Enum.GetName throw, so
                // both end in the catch; an undefined numeric value of an enum gives null rather
                // than an empty string.
                return Enum.GetName(value.GetType(), value);
            }
            catch
            {
                return string.Empty;
            }
            
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
