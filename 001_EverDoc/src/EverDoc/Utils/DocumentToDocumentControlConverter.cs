/*
 * Maps a bound ReadOnlyObservableCollection<Document> to a sequence of AbDocumentItem views for
 * one-way bindings; any other value, including a plain ObservableCollection, gives null.
 */
using System;
using System.Linq;
using System.Windows.Data;
using Everdoc.Models;
using Everdoc.Controls.AbControls;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Everdoc.Utils
{
    public sealed class DocumentToDocumentControlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var obj = value as ReadOnlyObservableCollection<Document>;

            if (obj != null)
            {
                // The projection is deferred, so each enumeration of the result creates fresh
                // AbDocumentItem instances.
                return obj.Select(x => new AbDocumentItem(x));
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
