/*
 * Reads and changes rows of the Tag table. Rename and ChangeColor run a parameterised UPDATE by
 * Guid and change the passed Tag object only when exactly one row changed, so the in-memory tag
 * follows the database. The other methods use DapperExtensions and Dapper for insert, delete,
 * listing, and the join that finds a document's tags through DocumentTags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using AbLog.Commons.Interfaces;
using Dapper;
using DapperExtensions;
using EverDoc.Model;

namespace EverDoc.Database
{
    public static class DbTagOperations
    {
        public static bool Rename(Tag tag, string newName)
        {
            using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
            {
                conn.Open();

                int rowsAffected;
                using (var command = new SQLiteCommand(conn))
                {
                    // The colon-prefixed named parameters are bound below, so the values are never
                    // spliced into the SQL text.
                    command.CommandText = "Update Tag Set Name = :name where Guid=:guid";
                    command.Parameters.Add("name", DbType.AnsiString).Value = newName;
                    command.Parameters.Add("guid", DbType.AnsiString).Value = tag.Guid;
                    rowsAffected = command.ExecuteNonQuery();
                }

                // ExecuteNonQuery returns the affected row count. It is 0 when no tag has this
                // Guid, in which case the object keeps its old name and false is returned.
                var result = rowsAffected == 1;
                if (rowsAffected == 1)
                    tag.Name = newName;

                return result;
            }
        }

        public static bool ChangeColor(Tag tag, string newColor)
        {
            using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
            {
                conn.Open();

                int rowsAffected;
                using (var command = new SQLiteCommand(conn))
                {
                    command.CommandText = "Update Tag Set Color = :color where Guid=:guid";
                    command.Parameters.Add("color", DbType.AnsiString).Value = newColor;
                    command.Parameters.Add("guid", DbType.AnsiString).Value = tag.Guid;
                    rowsAffected = command.ExecuteNonQuery();
                }

                var result = rowsAffected == 1;
                if (rowsAffected == 1)
                    tag.Color = newColor;

                return result;
            }
        }

        public static bool Remove(IAbLog log, Tag tag)
        {
            using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
            {
                // Both deletes always run, because each result is stored before they are combined,
                // and the method returns true only if both succeeded. The second call is not given
                // this connection.
                var tagDeleteResult = conn.Delete(tag);
                var dataSourceTagsResult = DbDataSourceTagsOperations.RemoveAllTagsForTag(log, tag);

                return tagDeleteResult && dataSourceTagsResult;
            }
        }

        public static IEnumerable<Tag> All()
        {
            using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
            {
                // ToList reads all rows before the connection is disposed.
                return conn.GetList<Tag>().ToList();
            }
        }

        public static List<Tag> FindAllForDocument(Document dbDocument)
        {
            using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
            {
                return FindAllForDocument(dbDocument, conn);
            }
        }

        public static List<Tag> FindAllForDocument(Document dbDocument, SQLiteConnection conn)
        {
            // Returns the tags linked to the document through DocumentTags; a document with no
            // links gives an empty list.
            return conn.Query<Tag>("SELECT t.* FROM Tag AS t JOIN DocumentTags dt ON t.Guid = dt.TagID WHERE dt.DocumentID = @documentId", new {documentId = dbDocument.Guid}).ToList();
        }

        public static bool Insert(IAbLog log, Tag tag)
        {
            using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
            {
                try
                {
                    // A failed insert, for example a name already in use once the unique
                    // idx_tag_name exists, is logged and reported as false.
                    conn.Insert(tag);
                }
                catch (Exception e)
                {
                    log?.Error(e);
                    return false;
                }

                return true;
            }
        }
    }
}
