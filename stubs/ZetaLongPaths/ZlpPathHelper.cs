// Stand-in for ZetaLongPaths.ZlpPathHelper (ZetaLongPaths library, not served): path helpers over
// System.IO.Path. File names are split off at '\' or '/'.
using System.IO;

namespace ZetaLongPaths
{
    public static class ZlpPathHelper
    {
        public static string Combine(params string[] paths)
        {
            return Path.Combine(paths);
        }

        /// <summary>The folder part of the path; null at the root.</summary>
        public static string GetDirectoryPathNameFromFilePath(string path) => Path.GetDirectoryName(path);

        public static string GetFileNameFromFilePath(string path) => path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);

        /// <summary>The extension with its dot ("a.pdf" gives ".pdf"); "" for a bare name, a name
        /// ending in a dot, and a dotfile such as ".profile".</summary>
        public static string GetExtension(string path)
        {
            var name = GetFileNameFromFilePath(path);
            var dot = name.LastIndexOf('.');
            return dot <= 0 || dot == name.Length - 1 ? "" : name.Substring(dot);
        }

        /// <summary>The file name less what GetExtension gives.</summary>
        public static string GetFileNameWithoutExtension(string path)
        {
            var name = GetFileNameFromFilePath(path);
            return name.Substring(0, name.Length - GetExtension(name).Length);
        }

        public static string ChangeExtension(string path, string extension) => Path.ChangeExtension(path, extension);

        public static string GetFullPath(string path) => Path.GetFullPath(path);

        public static string GetTempDirectoryPath() => Path.GetTempPath();
    }
}
