/*
 * Finds the SQLite database file under the application data folder and hands out connections to
 * it. Reading DbFile creates the file on first use by copying a database embedded as a resource,
 * so each connection from SimpleDbConnection points at a file that exists.
 */
using System.IO;
using System.Reflection;
using ZetaLongPaths;

namespace Everdoc.database
{
    internal class DaBaseRepository
    {
        public static class SqLiteBaseRepository
        {
            /// <summary>
            /// This is checked on every read, so a file deleted while the program runs is created
            /// again before the next connection.
            /// </summary>
            public static string DbFile
            {
                get
                {
                    var dbPath = ZlpPathHelper.Combine(AbSettings.G.GetAppDataPath(), "database", "everdoc.s3db");
                    if (!ZlpIOHelper.FileExists(dbPath))
                    {
                        CreateDb(dbPath);
                    }
                    return dbPath;
                }
            }

            public static System.Data.SQLite.SQLiteConnection SimpleDbConnection()
            {
                // The connection comes back unopened, and pooling lets short-lived connections
                // share up to 100 underlying handles.
                return new System.Data.SQLite.SQLiteConnection("Data Source=" + DbFile + ";Version=3;Pooling=True;Max Pool Size=100;");
            }

            private static void CreateDb(string filename)
            {
                // The guard is repeated here so that calling this method directly never overwrites
                // an existing database.
                if (ZlpIOHelper.FileExists(filename))
                {
                    return;
                }

                var directory = Path.GetDirectoryName(filename);
                if (directory != null && !ZlpIOHelper.DirectoryExists(directory))
                {
                    ZlpIOHelper.CreateDirectory(directory);
                }

                using (var fileStream = new FileStream(filename, FileMode.Create))
                using (var resource = Assembly.GetExecutingAssembly().GetManifestResourceStream("Everdoc.database.everdoc.s3db"))
                {
                    // If the resource is missing, an empty file is left in place.
                    if (resource != null)
                    {
                        // The whole resource is copied through one buffer sized to its length.
                        var buffer = new byte[resource.Length];
                        resource.Read(buffer, 0, buffer.Length);
                        fileStream.Write(buffer, 0, buffer.Length);
                    }
                    fileStream.Flush();
                    fileStream.Close();
                }
            }
        }
    }
}
