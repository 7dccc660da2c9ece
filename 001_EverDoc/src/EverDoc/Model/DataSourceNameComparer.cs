using System;
using System.Collections.Generic;

namespace EverDoc.Model
{
    /// <summary>
    /// Orders data sources by their shown name (the folder of a directory source), ignoring case.
    /// </summary>
    public sealed class DataSourceNameComparer : IComparer<DataSource>
    {
        public int Compare(DataSource x, DataSource y)
        {
            return string.Compare(x?.Name, y?.Name, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
