/*
 * Shortens a file name so it fits a given width in a TextBlock, keeping the extension and putting
 * "..." where characters were cut. It measures the full name in the TextBlock's font and compares
 * it with a width taken from the converter parameter or from the TextBlock. When the name is too
 * wide, it estimates an average character width and removes that many characters from the end of
 * the base name. If the cut fails, it logs the error and the full name is shown.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using AbDefault;
using ZetaLongPaths;

namespace EverDoc.View.Converters
{
    /// <summary>
    /// Converter class for filename. (Truncated filename).
    /// </summary>
    internal sealed class FilenameTruncateTextBlockConverter : IMultiValueConverter
    {
        #region Private Fields

        /// <summary>
        /// Replacement string.
        /// </summary>
        private static readonly string _replacement = "...";

        #endregion

        #region Public Methods

        /// <summary>
        /// Converts the given filename into truncated filename.
        /// </summary>
        /// <param name="values">Converted files.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        /// <returns>Truncated filename.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var result = new StringBuilder();
            var edited = false;
            // Both values are needed, a string name first and the target TextBlock second;
            // otherwise the result is an empty string.
            if (!(values[0] is string filename) || !(values[1] is TextBlock textBlock))
            {
                return "";
            }
            double maxWidth;
            if (parameter is string width)
            {
                // The parameter must be integer text; it takes precedence over the TextBlock's own
                // Width.
                maxWidth = int.Parse(width);
            }
            else
            {
                maxWidth = textBlock.Width;
            }
            var fontFormat = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);

            // Measured with the TextBlock's own font, size and DPI, so the width matches what the
            // TextBlock would render.
            var formattedText = new FormattedText(
                filename,
                CultureInfo.CurrentUICulture,
                textBlock.FlowDirection,
                fontFormat,
                textBlock.FontSize,
                textBlock.Foreground,
                VisualTreeHelper.GetDpi(textBlock).PixelsPerDip);
            // The overflow in pixels, cut to whole pixels; the name is
            // shortened only when it is wider than the available width.
            var overflowInPixels = (int)(formattedText.Width - maxWidth);
            if (formattedText.Width > maxWidth)
            {
                var extension = ZlpPathHelper.GetExtension(filename);
                var name = ZlpPathHelper.GetFileNameWithoutExtension(filename);
                var extensionText = new FormattedText(
                    extension,
                    CultureInfo.CurrentUICulture,
                    textBlock.FlowDirection,
                    fontFormat,
                    textBlock.FontSize,
                    textBlock.Foreground,
                    VisualTreeHelper.GetDpi(textBlock).PixelsPerDip);
                // Average pixel width of one base-name character; e.g. 300 px total minus a 20 px
                // extension over 28 characters gives 10 px.
                double oneLetterInPixels = (formattedText.Width - extensionText.Width) / name.Length;
                // E.g. a 45 px overflow at 10 px per character rounds 4.5 to 4, plus 3 for the
                // ellipsis, so 7 characters are removed.
                var removeCount = (int)Math.Round(overflowInPixels / oneLetterInPixels, MidpointRounding.ToEven) + _replacement.Length;
                try
                {
                    // If removeCount exceeds the name length, Substring throws, edited stays
                    // false, and the full name is returned.
                    result.Append(name.Substring(0, name.Length - removeCount));
                    result.Append(_replacement);
                    result.Append(extension);
                    edited = true;
                }
                catch (Exception e)
                {
                    AbstractApplication.Log.Error($"Error while truncate filename ({filename}, {name}, {removeCount}", e);
                }
            }
            // Returns the shortened text only when every append succeeded.
            return !edited ? filename : result.ToString();
        }

        /// <summary>
        /// Convert back data.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetTypes">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        /// <returns>Object.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();

        #endregion
    }
}
