// Stand-in for DapperExtensions' DapperIgnoreAttribute (DapperExtensions library, not served): marks
// a member of an entity class that has no column in its table.
using System;

namespace DapperExtensions.Attributes
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class DapperIgnoreAttribute : Attribute
    {
    }
}
