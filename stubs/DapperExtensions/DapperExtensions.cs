// Stand-in for DapperExtensions' static DapperExtensions class (DapperExtensions library, not
// served): insert, update, delete, get, list and count rows of an entity class over any
// IDbConnection. The SQL is built from the class: the table is named as the class, the columns are
// its public properties that can be read and set and have no [DapperIgnore], the key is the
// property Guid, and a predicate is an object (mostly anonymous) whose properties are ANDed as
// "column = value". Every value goes as a parameter; Dapper runs the SQL (opening a closed
// connection for the call) and maps the rows.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Dapper;
using DapperExtensions.Attributes;
using DapperExtensions.Sql;

namespace DapperExtensions
{
    public static class DapperExtensions
    {
        private const string KeyName = "Guid";

        /// <summary>The dialect the built SQL is written in.</summary>
        public static SqliteDialect SqlDialect { get; set; } = new SqliteDialect();

        public static void Insert<T>(this IDbConnection connection, T entity) where T : class
        {
            var columns = Columns(typeof(T));
            var sql = $"INSERT INTO {Table<T>()} ({string.Join(", ", columns.Select(c => Quote(c.Name)))}) " +
                      $"VALUES ({string.Join(", ", columns.Select(c => "@" + c.Name))})";
            connection.Execute(sql, Values(entity, columns));
        }

        /// <summary>Writes every column of the row with the entity's key; true when a row was
        /// changed.</summary>
        public static bool Update<T>(this IDbConnection connection, T entity) where T : class
        {
            var columns = Columns(typeof(T));
            var sql = $"UPDATE {Table<T>()} SET " +
                      string.Join(", ", columns.Where(c => c.Name != KeyName).Select(c => $"{Quote(c.Name)} = @{c.Name}")) +
                      $" WHERE {Quote(KeyName)} = @{KeyName}";
            return connection.Execute(sql, Values(entity, columns)) > 0;
        }

        /// <summary>Deletes the row with the entity's key; true when a row went.</summary>
        public static bool Delete<T>(this IDbConnection connection, T entity) where T : class
        {
            var parameters = new DynamicParameters();
            parameters.Add(KeyName, typeof(T).GetProperty(KeyName).GetValue(entity));
            return connection.Execute($"DELETE FROM {Table<T>()} WHERE {Quote(KeyName)} = @{KeyName}", parameters) > 0;
        }

        /// <summary>Deletes the rows that match the predicate; true when any row went.</summary>
        public static bool Delete<T>(this IDbConnection connection, object predicate) where T : class
        {
            var parameters = new DynamicParameters();
            return connection.Execute($"DELETE FROM {Table<T>()}{Where(predicate, parameters)}", parameters) > 0;
        }

        /// <summary>The row whose key is the given value, or the first row matching a key object
        /// such as new { Guid = ... }; null when there is none.</summary>
        public static T Get<T>(this IDbConnection connection, object id) where T : class
        {
            var parameters = new DynamicParameters();
            string where;
            if (id is string || id is ValueType)
            {
                parameters.Add(KeyName, id);
                where = $" WHERE {Quote(KeyName)} = @{KeyName}";
            }
            else
            {
                where = Where(id, parameters);
            }
            return connection.QueryFirstOrDefault<T>(Select<T>() + where, parameters);
        }

        /// <summary>All rows, or those matching the predicate. As in the library, unbuffered by
        /// default: the rows are read while the caller enumerates them, so the connection must still
        /// be usable then.</summary>
        public static IEnumerable<T> GetList<T>(this IDbConnection connection, object predicate = null, bool buffered = false) where T : class
        {
            var parameters = new DynamicParameters();
            return connection.Query<T>(Select<T>() + Where(predicate, parameters), parameters, buffered: buffered);
        }

        public static int Count<T>(this IDbConnection connection, object predicate) where T : class
        {
            var parameters = new DynamicParameters();
            return connection.ExecuteScalar<int>($"SELECT COUNT(*) FROM {Table<T>()}{Where(predicate, parameters)}", parameters);
        }

        private static string Quote(string name) => SqlDialect.QuoteName(name);

        private static string Table<T>() => Quote(typeof(T).Name);

        private static string Select<T>() =>
            $"SELECT {string.Join(", ", Columns(typeof(T)).Select(c => Quote(c.Name)))} FROM {Table<T>()}";

        private static PropertyInfo[] Columns(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.CanWrite
                            && !p.IsDefined(typeof(DapperIgnoreAttribute), true))
                .ToArray();
        }

        private static DynamicParameters Values(object entity, IEnumerable<PropertyInfo> columns)
        {
            var parameters = new DynamicParameters();
            foreach (var column in columns)
            {
                parameters.Add(column.Name, column.GetValue(entity));
            }
            return parameters;
        }

        /// <summary>" WHERE a = @a AND b = @b" from the predicate's properties, their values added
        /// to the parameters; "" for no predicate.</summary>
        private static string Where(object predicate, DynamicParameters parameters)
        {
            if (predicate == null)
            {
                return "";
            }
            var conditions = new List<string>();
            foreach (var property in predicate.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                parameters.Add(property.Name, property.GetValue(predicate));
                conditions.Add($"{Quote(property.Name)} = @{property.Name}");
            }
            return conditions.Count == 0 ? "" : " WHERE " + string.Join(" AND ", conditions);
        }
    }
}
