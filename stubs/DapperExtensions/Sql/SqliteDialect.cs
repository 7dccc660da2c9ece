// Stand-in for DapperExtensions' SQLite dialect (DapperExtensions library, not served): how the
// built SQL writes table and column names for SQLite.
namespace DapperExtensions.Sql
{
    /// <summary>SQLite: names in backticks (unlike a name in double quotes, one that names no
    /// column is an error, never taken for a string).</summary>
    public class SqliteDialect
    {
        public string QuoteName(string name) => "`" + name.Replace("`", "``") + "`";
    }
}
