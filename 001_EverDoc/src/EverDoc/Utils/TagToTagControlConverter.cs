/*
 * Maps a bound List<Tag> to clickable AbTagControl views for one-way bindings; any other value
 * gives null and ConvertBack isn't supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Everdoc.Models;
using Everdoc.Controls.AbControls;

namespace Everdoc.Utils
{
    public sealed class TagToTagControlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var obj = value as List<Tag>;

            if (obj != null)
            {
                // Null entries become null items instead of being dropped, so the result has as
                // many items as the list; the projection is deferred and builds new controls on
                // each enumeration.
                return obj.Select(x =>
                {
                    if (x != null)
                        return new AbTagControl(x){IsClickable = true};
                    return null;
                });
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
