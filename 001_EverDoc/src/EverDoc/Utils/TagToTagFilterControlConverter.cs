using System;
using System.Linq;
using System.Windows.Data;
using Everdoc.Controls.Sidebar.Filter;
using Everdoc.Models;

namespace Everdoc.Utils {
	public sealed class TagToTagFilterControlConverter : IValueConverter {
		/// <summary>
		/// Convert a value. 
		/// </summary>
		/// <returns>
		/// A converted value. If the method returns null, the valid null value is used.
		/// </returns>
		/// <param name="value">The value produced by the binding source.</param><param name="targetType">The type of the binding target property.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			// Exceptions are logged and the binding gets null instead of failing.
			try {
				var list = value as System.Collections.ObjectModel.ObservableCollection<Tag>;
				if (list != null)
				{
					// Tags are listed by name, with one new filter control per tag built on every
					// conversion.
					return list.OrderBy(x => x.Name).Select(x => new TagFilterControl(x)).ToList();
				}
			} catch(Exception e) {
				AbSettings.G.log(e);
			}
			return null;
		}

		/// <summary>
		/// Converting back is not supported.
		/// </summary>
		/// <param name="value">The value that is produced by the binding target.</param><param name="targetType">The type to convert to.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}
