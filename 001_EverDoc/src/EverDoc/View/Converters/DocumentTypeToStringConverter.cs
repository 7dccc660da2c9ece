using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using EverDocCommons.Model.Enums;

namespace EverDoc.View.Converters
{
    /// <summary>
    /// Custom converter for document type.
    /// </summary>
    public sealed class DocumentTypeToStringConverter : IValueConverter
    {
        /// <summary>
        /// Converts the document type into string.
        /// </summary>
        /// <param name="value">Document type.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        /// <returns>Formatted string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null binding value yields null rather than an empty string, so the target shows
            // nothing.
            if (value == null)
            {
                return null;
            }
            if (value is List<DocumentType> list)
            {
                // Each element is written by its enum name, joined with ", " and upper-cased as a
                // whole, so two entries give "A, B" in capitals; an empty list gives an empty
                // string.
                return string.Join(", ", list).ToUpper();
            }
            if (value is long)
            {
                // A long value is narrowed to int before the enum cast, so values outside the int
                // range wrap; an undefined number prints as its digits.
                var number = (long)value;
                var type = (DocumentType)(int)number;
                return type.ToString().ToUpper();
            }
            if (value is string || value is DocumentType)
            {
                try
                {
                    // ToUpper uses the current culture, so the result can differ between UI
                    // languages.
                    return value.ToString().ToUpper();
                }
                catch (Exception)
                {
                    return null;
                }
            }
            // Any other value type, including int, yields null.
            return null;
        }

        /// <summary>
        /// Converts back the data.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        /// <returns>Object.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
