// Stand-in for ZetaLongPaths.ZlpPathHelper (ZetaLongPaths library, not served): path helpers over
// System.IO.Path.
using System.IO;

namespace ZetaLongPaths
{
    public static class ZlpPathHelper
    {
        public static string Combine(params string[] paths)
        {
            return Path.Combine(paths);
        }
    }
}
