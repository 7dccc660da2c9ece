/*
 * Formats document types for one-way bindings: a List<DocumentType> becomes one comma-separated
 * string, and any other value is read as a number and mapped to its DocumentType name; ConvertBack
 * isn't supported.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;
using Everdoc.Models.Enums;

namespace Everdoc.Utils.Converters
{
    public sealed class FileTypeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var list = value as List<DocumentType>;

            if (list != null)
            {
                return string.Join(", ", list);
            }

            try
            {
                // The value's text is parsed as an int and cast, so 2 or "2" both give the name of
                // member 2, and an int with no member prints as digits; a null value or
                // non-numeric text throws and ends in the catch, giving null.
                return ((DocumentType)int.Parse(value.ToString())).ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
