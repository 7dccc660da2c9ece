/*
 * Sort direction and sort member path, tied to one data source GUID.
 */
using System.ComponentModel;

namespace EverDoc.Model
{
    public sealed class SortInformation
    {
        public ListSortDirection Direction { get; set; }
        public string SortMemberPath { get; set; }
        public string DataSourceGuid { get; set; }
    }
}
