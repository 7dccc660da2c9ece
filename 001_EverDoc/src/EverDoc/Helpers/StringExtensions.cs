using System;
using System.Text;

namespace EverDoc.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// The Replace overload that .NET Framework lacks: every occurrence of oldValue, found with
        /// the given comparison, becomes newValue; the rest of the text keeps its casing.
        /// </summary>
        public static string Replace(this string text, string oldValue, string newValue, StringComparison comparisonType)
        {
            if (string.IsNullOrEmpty(oldValue))
                throw new ArgumentException("String cannot be of zero length.", nameof(oldValue));

            var result = new StringBuilder();
            int previous = 0;
            int index = text.IndexOf(oldValue, comparisonType);
            while (index != -1)
            {
                result.Append(text, previous, index - previous).Append(newValue);
                previous = index + oldValue.Length;
                index = text.IndexOf(oldValue, previous, comparisonType);
            }

            return result.Append(text, previous, text.Length - previous).ToString();
        }
    }
}
