using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using AbLog.Commons.Interfaces;
using DapperExtensions;

namespace EverDoc.Database
{
    public static class DbHelper
    {
        public static void PerformDbCheck(IAbLog log, double appVersion)
        {
            try
            {
                if (appVersion >= 3.01)
                {
                    using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
                    {
                        conn.Open();

                        bool hasInitialScan;
                        // table_info yields one row per column, and its "name" field is collected
                        // to test for InitialScan.
                        using (var command = new SQLiteCommand("PRAGMA table_info('DataSource');"))
                        {
                            command.Connection = conn;
                            var results = new List<string>();
                            using (var r = command.ExecuteReader())
                                while (r.Read())
                                    results.Add(r["name"].ToString());
                            hasInitialScan = results.Contains("InitialScan");
                        }

                        // check if table exists
                        if (conn.GetSchema("Tables").Select(string.Format("Table_Name = '{0}'", "DataSourceTags")).Length != 1)
                        {
                            log?.Info("Table 'DataSourceTags' does not exists. Adding now.");
                            // This table has to exist before the 5.00 step, which puts a unique
                            // index on it.
                            using (var command = new SQLiteCommand("CREATE TABLE DataSourceTags (GUID VARCHAR NOT NULL PRIMARY KEY, DataSourceID VARCHAR NOT NULL, TagID VARCHAR NOT NULL);"))
                            {
                                command.Connection = conn;
                                command.ExecuteNonQuery();
                            }
                        }

                        if (!hasInitialScan)
                        {
                            log?.Info("Column 'InitialScan' does not exists. Adding now.");
                            // SQLite accepts ADD COLUMN with NOT NULL only when a non-null default
                            // is given, and existing rows take false.
                            using (var command = new SQLiteCommand("ALTER TABLE DataSource ADD COLUMN InitialScan BOOLEAN DEFAULT false NOT NULL;"))
                            {
                                command.Connection = conn;
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                }

                // Same column test as the step above, here for Document.Rescan.
                if (appVersion >= 3.15)
                {
                    using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
                    {
                        conn.Open();

                        bool hasRescan;
                        using (var command = new SQLiteCommand("PRAGMA table_info('Document');"))
                        {
                            command.Connection = conn;
                            var results = new List<string>();
                            using (var r = command.ExecuteReader())
                                while (r.Read())
                                    results.Add(r["name"].ToString());

                            hasRescan = results.Contains("Rescan");
                        }

                        if (!hasRescan)
                        {
                            log?.Info("Column 'Rescan' does not exists. Adding now.");
                            using (var command = new SQLiteCommand("ALTER TABLE Document ADD COLUMN Rescan BOOLEAN DEFAULT false NOT NULL;"))
                            {
                                command.Connection = conn;
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                }

                if (appVersion >= 5.00)
                {
                    using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
                    {
                        conn.Open();

                        bool hasIndices;
                        // index_list yields one row per index on the table. Only idx_datasource is
                        // looked for, and its presence is taken to mean that all six indexes
                        // exist.
                        using (var command = new SQLiteCommand("PRAGMA index_list('DataSource');"))
                        {
                            command.Connection = conn;
                            var results = new List<string>();
                            using (var r = command.ExecuteReader())
                                while (r.Read())
                                    results.Add(r["name"].ToString());

                            hasIndices = results.Contains("idx_datasource");
                        }

                        if (!hasIndices)
                        {
                            log?.Info("Indices do not exist. Adding now.");
                            // The six statements run in one transaction. If one fails, for example
                            // a unique index over rows that already hold duplicates, Commit is
                            // never reached, disposing the transaction rolls back all of them, and
                            // the outer catch logs the error.
                            using (var tr = conn.BeginTransaction())
                            {
                                var sqls = new string[]
                                {
                                    "CREATE UNIQUE INDEX `idx_datasource` ON `DataSource` ( `Guid`, `SourceType` )",
                                    "CREATE UNIQUE INDEX `idx_datasourcetags` ON `DataSourceTags` ( `DataSourceID`, `TagID` )",
                                    "CREATE UNIQUE INDEX `idx_document` ON `Document` ( `Guid`, `DataSourceID` )",
                                    "CREATE UNIQUE INDEX `idx_documenttags` ON `DocumentTags` ( `DocumentID`, `TagID` )",
                                    "CREATE UNIQUE INDEX `idx_tag_guid` ON `Tag` ( `Guid` )",
                                    "CREATE UNIQUE INDEX `idx_tag_name` ON `Tag` ( `Name` )"
                                };
                                using (var cmd = new SQLiteCommand(conn))
                                {
                                    foreach (var sql in sqls)
                                    {
                                        cmd.CommandText = sql;
                                        cmd.ExecuteNonQuery();
                                        // Resets the command between statements so it can be
                                        // reused with the next text.
                                        cmd.Reset();
                                    }
                                }

                                tr.Commit();
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The caller gets no return value or exception, so a failure shows up only in the
                // log.
                log?.Error("Could not perform DB check", e);
            }
        }
    }
}
