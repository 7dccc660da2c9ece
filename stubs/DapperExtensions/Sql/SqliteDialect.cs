// Stand-in for DapperExtensions' SQL dialects (DapperExtensions library, not served): how the
// built SQL writes table and column names for the database in use.
namespace DapperExtensions.Sql
{
    public interface ISqlDialect
    {
        string QuoteName(string name);
    }

    /// <summary>SQLite: names in backticks (unlike a name in double quotes, one that names no
    /// column is an error, never taken for a string).</summary>
    public class SqliteDialect : ISqlDialect
    {
        public string QuoteName(string name) => "`" + name.Replace("`", "``") + "`";
    }
}
