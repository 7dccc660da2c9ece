/*
 * Saves, updates, finds and deletes data source rows in the SQLite database through
 * DapperExtensions. Each public method opens its own connection, and the overloads that take a
 * connection let Save reuse the one it already holds. Save picks insert or update by calling
 * Exists, which opens a second connection. Remove also deletes the source's documents and tag
 * links and clears the document cache. All rebuilds each folder-type source as a new object tied
 * to a log.
 */
using System.Collections.Generic;
using System.IO.Compression;
using System.Data;
using System.Linq;
using AbLog.Commons.Interfaces;
using DapperExtensions;
using EverDoc.Model;
using EverDoc.Model.Enums;

namespace EverDoc.Database
{
    public static class DbDataSourceOperations
    {
        /// <summary>
        /// If no row has this Guid, a copy holding only Guid, Folder, SourceType, State and
        /// InitialScan is inserted. Otherwise the whole object passed in is written as an update.
        /// </summary>
        public static void Save(IAbLog log, DataSource dataSource)
        {
            using var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection();
            if (!Exists(dataSource.Guid))
            {
                log?.Info($"Saving new data source {dataSource.Folder}");
                var insertDs = new DataSource
                                   {
                                       Guid = dataSource.Guid,
                                       Folder = dataSource.Folder,
                                       SourceType = dataSource.SourceType,
                                       State = dataSource.State,
                                       InitialScan = dataSource.InitialScan
                                   };
                conn.Insert(insertDs);
            }
            else
            {
                Update(dataSource, conn);
            }
        }
        public static void Update(DataSource dataSource)
        {
            using var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection();
            Update(dataSource, conn);
        }
        public static void Update(DataSource dataSource, System.Data.SQLite.SQLiteConnection conn)
        {
            // Through IDbConnection: on SQLiteConnection itself Update names its event.
            ((IDbConnection)conn).Update(dataSource);
        }

        /// <summary>
        /// Any exception makes this return false. No transaction is used, so deletes that ran
        /// before the exception stay done.
        /// </summary>
        public static bool Remove(DataSource dataSource)
        {
            using var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection();
            try
            {
                // Deletes by Guid, then the dependent documents and tags linked by DataSourceID.
                var dataSourceDeleted = conn.Delete<DataSource>(new { Guid = dataSource.Guid });
                conn.Delete<Document>(new { DataSourceID = dataSource.Guid });
                // The cache is cleared right after the document rows are deleted and before the
                // tag links are.
                DbDocumentOperations.ClearCache();
                conn.Delete<DataSourceTags>(new { DataSourceID = dataSource.Guid });

                // A source with no documents or no tags has nothing more to delete, so only the
                // source row decides the result.
                return dataSourceDeleted;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A failed query counts as not existing. For example, an error while reading makes Save
        /// try an insert.
        /// </summary>
        public static bool Exists(string guid)
        {
            using var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection();
            try
            {
                return conn.Get<DataSource>(new { Guid = guid }) != null;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public static DataSource? FindOneBySourceType(DataSourceType type)
        {
            using var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection();
            return FindOneBySourceType(type, conn);
        }
        public static DataSource? FindOneBySourceType(DataSourceType type, System.Data.SQLite.SQLiteConnection conn)
        {
            // If several rows share the type, the first row returned is used and the rest are
            // ignored. If no row matches, the result is null.
            List <DataSource> rs = conn.GetList<DataSource>(new { SourceType = (int)type }).ToList();
            if (rs.Count == 0)
            {
                return null;
            }
            return rs[0];
        }
        /// <summary>
        /// Only rows of type DataSourceType.Ordner are returned. Because this is an iterator, the
        /// query runs only when enumeration starts, and the connection stays open until enumeration
        /// ends or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<DataSource> All(IAbLog log)
        {
            using var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection();
            foreach (var dataSource in conn.GetList<DataSource>(new { SourceType = (int)DataSourceType.Ordner }))
            {
                // The stored State is replaced by Ready, so a source saved as Scanning comes back
                // as Ready.
                yield return new DataSource(log)
                                 {
                                     Folder = dataSource.Folder,
                                     Guid = dataSource.Guid,
                                     SourceType = dataSource.SourceType,
                                     State = DataSourceState.Ready,
                                     InitialScan = dataSource.InitialScan
                                 };
            }
        }
    }
}
