// Stand-in for ZetaLongPaths.ZlpFileInfo (ZetaLongPaths library, not served): a file over
// System.IO.FileInfo.
using System.IO;

namespace ZetaLongPaths
{
    public class ZlpFileInfo
    {
        private readonly FileInfo _info;

        public ZlpFileInfo(string path)
        {
            _info = new FileInfo(path);
        }

        public string FullName => _info.FullName;

        public string Name => _info.Name;
    }
}
