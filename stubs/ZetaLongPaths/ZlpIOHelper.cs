// Stand-in for ZetaLongPaths.ZlpIOHelper (ZetaLongPaths library, not served): file and folder
// operations over System.IO.
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Win32.SafeHandles;

namespace ZetaLongPaths
{
    public static class ZlpIOHelper
    {
        // Keeps each stream behind a handed-out handle alive as long as the handle, so that the
        // stream's finaliser does not close the handle under the caller.
        private static readonly ConditionalWeakTable<SafeFileHandle, FileStream> _handleOwners = new();

        public static bool FileExists(string path) => File.Exists(path);

        public static bool DirectoryExists(string path) => Directory.Exists(path);

        /// <summary>Creates the folder and its parents; an existing folder is accepted.</summary>
        public static void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public static void MoveDirectory(string source, string target) => Directory.Move(source, target);

        public static void MoveDirectory(string source, string target, bool overwrite)
        {
            if (overwrite && Directory.Exists(target))
            {
                Directory.Delete(target, true);
            }
            Directory.Move(source, target);
        }

        public static void CopyFile(string source, string target, bool overwrite) => File.Copy(source, target, overwrite);

        public static void MoveFile(string source, string target) => File.Move(source, target);

        /// <summary>The files directly in the folder that match the pattern.</summary>
        public static ZlpFileInfo[] GetFiles(string directory, string searchPattern)
        {
            return Directory.GetFiles(directory, searchPattern, SearchOption.TopDirectoryOnly)
                .Select(f => new ZlpFileInfo(f)).ToArray();
        }

        /// <summary>Opens the file with the asked access and sharing.</summary>
        public static SafeFileHandle CreateFileHandle(string path, Native.CreationDisposition disposition,
            Native.FileAccess access, Native.FileShare share)
        {
            var mode = disposition switch
            {
                Native.CreationDisposition.CreateNew => FileMode.CreateNew,
                Native.CreationDisposition.CreateAlways => FileMode.Create,
                Native.CreationDisposition.OpenAlways => FileMode.OpenOrCreate,
                Native.CreationDisposition.TruncateExisting => FileMode.Truncate,
                _ => FileMode.Open
            };
            var fileAccess = (access.HasFlag(Native.FileAccess.GenericRead) ? FileAccess.Read : 0)
                | (access.HasFlag(Native.FileAccess.GenericWrite) ? FileAccess.Write : 0);
            var stream = new FileStream(path, mode, fileAccess, (FileShare)share);
            _handleOwners.Add(stream.SafeFileHandle, stream);
            return stream.SafeFileHandle;
        }
    }
}
