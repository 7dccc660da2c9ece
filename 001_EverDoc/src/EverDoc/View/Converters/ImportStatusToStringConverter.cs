using System;
using System.Globalization;
using System.Windows.Data;
using AbDefault;
using AbLanguage;
using AbLanguage.Managers;
using EverDoc.Helpers;

namespace EverDoc.View.Converters
{
    /// <summary>
    /// Converter for import status.
    /// </summary>
    public sealed class ImportStatusToStringConverter : IValueConverter
    {
        /// <summary>
        /// Converts the import status into the string.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        /// <returns>Object.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws on null or a non-ImportStatus value; no fallback text is
            // returned in that case.
            var status = (ImportStatus) value;
            switch (status)
            {
                case ImportStatus.Success:
                    // The translation key suffixes do not follow the enum order; keep each key
                    // paired with its case when editing.
                    return AbstractApplication.Language.GetTranslation("EverDoc.ImportReport.Status1");
                case ImportStatus.NotSupported:
                    return AbstractApplication.Language.GetTranslation("EverDoc.ImportReport.Status2");
                case ImportStatus.AlreadyExists:
                    return AbstractApplication.Language.GetTranslation("EverDoc.ImportReport.Status3");
                case ImportStatus.Ignored:
                    return AbstractApplication.Language.GetTranslation("EverDoc.ImportReport.Status5");
                // Status4 is the label for every value not listed above, so Status5 belongs to
                // Ignored and Status4 to the remaining ones.
                default:
                    return AbstractApplication.Language.GetTranslation("EverDoc.ImportReport.Status4");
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
