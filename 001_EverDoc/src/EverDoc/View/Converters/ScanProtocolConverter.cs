using System;
using System.Globalization;
using System.Windows.Data;
using AbDefault;

namespace EverDoc.View.Converters
{
    /// <summary>
    /// Convert the scanner name depending on scanning protocol.
    /// </summary>
    public sealed class ScanProtocolConverter : IValueConverter
    {
        private const string TWAINPrefix = "TW-";
        private const string WIAPrefix = "WIA-";
        private const string TWAINPostfix = " (TWAIN)";
        private const string WIAPostfix = " (WIA)";

        /// <summary>
        /// Converts the given scanner.
        /// </summary>
        /// <param name="value">Scanner name.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        /// <returns>Converted value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Non-string values become null here and fall into the whitespace check, which
                // returns the original value unchanged.
                var scannerName = value as string;
                if (string.IsNullOrWhiteSpace(scannerName))
                {
                    return value;
                }
                // The ordinal prefix test is culture-sensitive, as StartsWith with one string
                // argument uses the current culture.
                if (scannerName.StartsWith(TWAINPrefix))
                {
                    // Drops the prefix and appends the protocol, so "TW-Scanner" becomes "Scanner
                    // (TWAIN)"; a name equal to the prefix alone yields " (TWAIN)".
                    return scannerName.Substring(TWAINPrefix.Length, scannerName.Length - TWAINPrefix.Length) + TWAINPostfix;
                }
                if (scannerName.StartsWith(WIAPrefix))
                {
                    return scannerName.Substring(WIAPrefix.Length, scannerName.Length - WIAPrefix.Length) + WIAPostfix;
                }
                // Names with neither prefix are shown as given.
                return scannerName;
            }
            catch (Exception exc)
            {
                AbstractApplication.Log.Error("Error while converting scanner name", exc);
                // On failure the label is an empty string, not the raw value, after logging.
                return "";
            }
        }

        /// <summary>
        /// Converts back.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        /// <returns>Object.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
