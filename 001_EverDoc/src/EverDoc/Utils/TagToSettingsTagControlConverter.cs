/*
 * Maps a bound ObservableCollection<Tag> to AbKeywordSettingsControl views for the tag settings
 * screen; any other value gives null and ConvertBack isn't supported.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Everdoc.Models;
using Everdoc.Controls.AbControls;

namespace Everdoc.Utils
{
    public sealed class TagToSettingsTagControlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var tags = value as ObservableCollection<Tag>;
        
            if(tags != null)
            {
                // Deferred projection: every enumeration creates new settings controls, one per
                // tag in the collection at that moment.
                return tags.Select(x=>new AbKeywordSettingsControl(x));
            }
            
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
