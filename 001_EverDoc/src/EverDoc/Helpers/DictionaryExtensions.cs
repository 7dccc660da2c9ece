using System;
using System.Collections.Generic;
using System.Linq;

namespace EverDoc.Helpers
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// ContainsValue for text values, compared with the given comparison (e.g. paths ignoring
        /// case).
        /// </summary>
        public static bool ContainsValue<TKey>(this Dictionary<TKey, string> dictionary, string value, StringComparison comparisonType)
        {
            return dictionary.Values.Any(v => string.Equals(v, value, comparisonType));
        }
    }
}
