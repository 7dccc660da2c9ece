using System;
using System.Collections.Generic;
using System.Linq;
using AbLog.Commons.Interfaces;
using DapperExtensions;
using EverDoc.Model;

namespace EverDoc.Database
{
    /// <summary>
    /// The tags a data source hands to the documents of its first scan (table DataSourceTags).
    /// </summary>
    public static class DbDataSourceTagsOperations
    {
        /// <summary>
        /// Links each tag to the source once; a null list links nothing.
        /// </summary>
        public static void Insert(DataSource dataSource, IEnumerable<Tag> tags)
        {
            if (tags == null)
                return;

            using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
            {
                foreach (var tag in tags)
                {
                    if (conn.Count<DataSourceTags>(new { DataSourceID = dataSource.Guid, TagID = tag.Guid }) == 0)
                    {
                        conn.Insert(new DataSourceTags { Guid = Guid.NewGuid().ToString(), DataSourceID = dataSource.Guid, TagID = tag.Guid });
                    }
                }
            }
        }

        public static IEnumerable<DataSourceTags> GetAllTagsForDataSource(IAbLog log, DataSource dataSource)
        {
            using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
            {
                try
                {
                    return conn.GetList<DataSourceTags>(new { DataSourceID = dataSource.Guid }).ToList();
                }
                catch (Exception e)
                {
                    log?.Error("Error reading the tags of data source '" + dataSource.Folder + "' from database.", e);
                    return Enumerable.Empty<DataSourceTags>();
                }
            }
        }

        /// <summary>
        /// Unlinks the tag from every source. True unless the delete failed, also when no source
        /// had the tag.
        /// </summary>
        public static bool RemoveAllTagsForTag(IAbLog log, Tag tag)
        {
            using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
            {
                try
                {
                    conn.Delete<DataSourceTags>(new { TagID = tag.Guid });
                    return true;
                }
                catch (Exception e)
                {
                    log?.Error("Error deleting all data source references to [" + tag.Name + "] in database.", e);
                    return false;
                }
            }
        }
    }
}
