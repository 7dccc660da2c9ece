/*
 * Finds the SQLite database file under the per-user local application data folder and builds
 * connections to it. Each read of DbFile builds the path, and if no file exists there, it first
 * copies the database embedded in the assembly to that path. So the first connection request
 * creates the file. SimpleDbConnection only builds a pooled connection string from that path and
 * does not open the connection.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using AbCommons.Helper;
using ZetaLongPaths;

namespace EverDoc.Database;

internal static class DbBaseRepository
{
    public static class SqLiteBaseRepository
    {
        public static string DbFile
        {
            get
            {
                var path = ZlpPathHelper.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath("Obrotia", nameof(EverDoc)),
                    "database", "everdoc.s3db");

                if (!ZlpIOHelper.FileExists(path))
                    CreateDb(path);

                return path;
            }
        }

        public static SQLiteConnection SimpleDbConnection()
        {
            return new SQLiteConnection("Data Source=" + DbFile + ";Version=3;Pooling=True;Max Pool Size=100;");
        }

        private static void CreateDb(string filename)
        {
            // Repeats DbFile's check, so calling this for an existing file changes nothing.
            if (ZlpIOHelper.FileExists(filename)) return;

            var directory = ZlpPathHelper.GetDirectoryPathNameFromFilePath(filename);
            if (directory is not null && !ZlpIOHelper.DirectoryExists(directory))
                ZlpIOHelper.CreateDirectory(directory);

            using var stream = new FileStream(filename, FileMode.Create);
            using var dbStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("EverDoc.Database.everdoc.s3db");

            // FileMode.Create has already made the file, so if the resource is missing an empty
            // file stays and DbFile will not copy again.
            if (dbStream is not null)
            {
                // The buffer is one byte longer than the resource, and only the resource's length
                // is written.
                var buffer = new byte[dbStream.Length + 1];
                dbStream.Read(buffer, 0, Convert.ToInt32(dbStream.Length));
                stream.Write(buffer, 0, Convert.ToInt32(buffer.Length - 1));
            }

            stream.Flush();
            stream.Close();
        }
    }
}
