// Stand-in for ZetaLongPaths.ZlpDirectoryInfo (ZetaLongPaths library, not served): a folder over
// System.IO.DirectoryInfo.
using System.IO;
using System.Linq;

namespace ZetaLongPaths
{
    public class ZlpDirectoryInfo
    {
        private readonly DirectoryInfo _info;

        public ZlpDirectoryInfo(string path)
        {
            _info = new DirectoryInfo(path);
        }

        public ZlpDirectoryInfo(ZlpDirectoryInfo other) : this(other.FullName)
        {
        }

        public string FullName => _info.FullName;

        public string Name => _info.Name;

        public bool Exists => Directory.Exists(_info.FullName);

        /// <summary>The folder above, null at the root.</summary>
        public ZlpDirectoryInfo Parent => _info.Parent == null ? null : new ZlpDirectoryInfo(_info.Parent.FullName);

        public Native.FileAttributes Attributes => (Native.FileAttributes)File.GetAttributes(_info.FullName);

        public void Create() => Directory.CreateDirectory(_info.FullName);

        /// <summary>The folders directly in this folder.</summary>
        public ZlpDirectoryInfo[] GetDirectories()
        {
            return Directory.GetDirectories(_info.FullName).Select(d => new ZlpDirectoryInfo(d)).ToArray();
        }

        /// <summary>The files directly in this folder.</summary>
        public ZlpFileInfo[] GetFiles()
        {
            return Directory.GetFiles(_info.FullName).Select(f => new ZlpFileInfo(f)).ToArray();
        }
    }
}
