// Stand-in for ZetaLongPaths.ZlpIOHelper (ZetaLongPaths library, not served): file and folder
// operations over System.IO.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace ZetaLongPaths
{
    public static class ZlpIOHelper
    {
        public static bool FileExists(string path) => File.Exists(path);

        public static bool DirectoryExists(string path) => Directory.Exists(path);

        /// <summary>Creates the folder and its parents; an existing folder is accepted.</summary>
        public static void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public static void DeleteFile(string path) => File.Delete(path);

        public static void DeleteDirectory(string path, bool recursive) => Directory.Delete(path, recursive);

        public static void MoveFile(string source, string target, bool overwrite)
        {
            if (overwrite && File.Exists(target))
            {
                File.Delete(target);
            }
            File.Move(source, target);
        }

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

        public static ZlpDirectoryInfo[] GetDirectories(string directory, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetDirectories(directory, searchPattern, searchOption)
                .Select(d => new ZlpDirectoryInfo(d)).ToArray();
        }

        public static Native.FileAttributes GetFileAttributes(string path) => (Native.FileAttributes)File.GetAttributes(path);

        /// <summary>Reads the file as strict UTF-8 (a byte order mark may name another Unicode
        /// form): bytes that are no valid UTF-8 throw DecoderFallbackException.</summary>
        public static string ReadAllText(string path) => File.ReadAllText(path, new UTF8Encoding(false, true));

        public static string ReadAllText(string path, Encoding encoding) => File.ReadAllText(path, encoding);

        public static void WriteAllBytes(string path, byte[] bytes) => File.WriteAllBytes(path, bytes);

        /// <summary>Opens the file with the asked access and sharing.</summary>
        public static SafeFileHandle CreateFileHandle(string path, Native.CreationDisposition disposition,
            Native.FileAccess access, Native.FileShare share)
        {
            var mode = disposition == Native.CreationDisposition.CreateAlways ? FileMode.Create : FileMode.Open;
            var fileAccess = (access.HasFlag(Native.FileAccess.GenericRead) ? FileAccess.Read : 0)
                | (access.HasFlag(Native.FileAccess.GenericWrite) ? FileAccess.Write : 0);
            var stream = new FileStream(path, mode, fileAccess, (FileShare)share);
            // The handed-out handle alone owns the open file: closing it frees the file (and its
            // sharing lock) at once. The stream and its own handle are left without finalisers so
            // that neither closes the file a second time.
            var streamHandle = stream.SafeFileHandle;
            GC.SuppressFinalize(stream);
            GC.SuppressFinalize(streamHandle);
            return new SafeFileHandle(streamHandle.DangerousGetHandle(), true);
        }

        /// <summary>As above; the callers' fifth flag (always false) changes nothing here.</summary>
        public static SafeFileHandle CreateFileHandle(string path, Native.CreationDisposition disposition,
            Native.FileAccess access, Native.FileShare share, bool flag)
        {
            return CreateFileHandle(path, disposition, access, share);
        }
    }
}
