/*
 * Keeps the Document table and an in-memory copy of it in step. Reads go through All(), which
 * loads the whole table once into a static list, and every write path (Save, Update, Remove,
 * Cleanup) ends by calling ClearCache so that the next All() reloads. Overloads that take a
 * SQLiteConnection let a caller run several writes over one connection, while the others open and
 * dispose their own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using AbLog.Commons.Interfaces;
using DapperExtensions;
using EverDoc.Model;
using ZetaLongPaths;

namespace EverDoc.Database
{
    public static class DbDocumentOperations
    {
        /// <summary>
        /// The cache is filled on the first call to All() and dropped by every write to the document
        /// table, so the next read queries the database again.
        /// </summary>
        private static List<Document> _allDocuments = new List<Document>();

        /// <summary>
        /// Replaces the list instead of clearing it, so a list that All() has already handed out
        /// keeps its old contents.
        /// </summary>
        internal static void ClearCache()
        {
            _allDocuments = new List<Document>();
        }

        public static void Save(Document doc)
        {
            using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
            {
                // Chooses insert or update by looking up the primary key Guid; the cache is
                // cleared on both paths, on the update path inside Update.
                if (conn.Get<Document>(doc.Guid) == null)
                {
                    conn.Insert(doc);
                    ClearCache();
                }
                else
                {
                    Update(doc, conn);
                }
            }
        }

        public static void Update(Document doc)
        {
            using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
            {
                Update(doc, conn);
            }
        }

        public static void Update(Document doc, SQLiteConnection conn)
        {
            // Through IDbConnection: on SQLiteConnection itself Update names its event.
            ((IDbConnection)conn).Update(doc);
            ClearCache();
        }

        public static void Remove(Document doc, SQLiteConnection conn)
        {
            // Deletes by Guid only, through an anonymous-object predicate.
            conn.Delete<Document>(new {doc.Guid});
            ClearCache();
        }

        public static void Remove(IEnumerable<Document> documents)
        {
            using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
            {
                // All deletions share this one connection, and each one still clears the cache.
                foreach (var document in documents)
                    Remove(document, conn);
            }
        }

        public static bool Exists(Document doc)
        {
            using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
            {
                // Matches on path, name and data source rather than Guid, so a document stored
                // under a different Guid still counts as existing.
                return conn.Count<Document>(new { doc.Path, doc.Name, doc.DataSourceID }) > 0;
            }
        }

        public static IEnumerable<Document> All()
        {
            // An empty list is the only "not loaded" marker, so when the table is empty every call
            // queries the database again.
            if (_allDocuments.Count == 0)
            {
                using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
                {
                    _allDocuments = conn.GetList<Document>().ToList();
                }
            }

            return _allDocuments;
        }

        public static IEnumerable<Document> FindForSource(DataSource dataSource)
        {
            // The filter is deferred: it runs when the result is enumerated, against the list that
            // All() returned at this call.
            return All().Where(d => d.DataSourceID == dataSource.Guid);
        }

        public static void Cleanup(IAbLog log, string dataSourceGuid)
        {
            using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
            {
                try
                {
                    // Reads the table directly, not through the cache; the cache is dropped below.
                    foreach (var document in conn.GetList<Document>().Where(d => d.DataSourceID == dataSourceGuid))
                    {
                        // Each row whose file is gone from disk is deleted on its own.
                        if (!ZlpIOHelper.FileExists(document.FullFilePath))
                        {
                            conn.Delete<Document>(new {document.Guid});
                        }
                    }
                }
                catch (Exception e)
                {
                    log?.Error(e);
                }
                // Runs even after a logged error, because some rows may already have been deleted
                // before the exception.
                ClearCache();
            }
        }
    }
}
