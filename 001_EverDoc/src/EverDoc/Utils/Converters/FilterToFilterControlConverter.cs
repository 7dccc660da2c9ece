using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using Everdoc.Controls.AbControls;
using Everdoc.Models;
using Everdoc.Utils.FilterPipe;

namespace Everdoc.Utils.Converters {
	public sealed class FilterToFilterControlConverter : IValueConverter {
		/// <summary>
		/// Convert a value. 
		/// </summary>
		/// <returns>
		/// A converted value. If the method returns null, the valid null value is used.
		/// </returns>
		/// <param name="value">The value produced by the binding source.</param><param name="targetType">The type of the binding target property.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			// Only a ReadOnlyObservableCollection of document filters is converted; any other
			// value gives null.
			var list = value as ReadOnlyObservableCollection<IFilter<Document>>;
			if (list != null)
			{
				// The projection is lazy, so new FilterControl objects are created again each time
				// the binding enumerates it.
				return list.Select(x => new FilterControl(x));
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
