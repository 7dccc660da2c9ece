/*
 * Turns a bound ObservableCollection<DataSource> into a sequence of DaDataSourceControl views, one
 * per source, for one-way bindings; any other value gives null and ConvertBack isn't supported.
 */
using System;
using System.Linq;
using System.Windows.Data;
using Everdoc.Models;
using Everdoc.Controls.AbControls;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Everdoc.Utils.Converters
{
    public sealed class SourceToSourceControlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var obj = value as ObservableCollection<DataSource>;

            if (obj != null)
            {
                // Select is deferred, so the controls are built when the binding enumerates the
                // result, and each further enumeration builds new controls.
                return obj.Select(x => new DaDataSourceControl(x));
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
