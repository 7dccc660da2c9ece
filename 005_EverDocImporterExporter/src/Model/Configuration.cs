/*
 * Archive metadata stored as config.cfg: the backup format version, the source library path, and
 * whether that library was outside the default location.
 */
using ZetaLongPaths;

namespace EverDocImporterExporter.Model
{
    public class Configuration
    {
        public BackupVersion BackupVersion
        {
            get;
            set;
        }

        public string EverDocLibraryPath
        {
            get;
            set;
        }

        public bool IsCustomPath
        {
            get;
            set;
        }
    }
}
