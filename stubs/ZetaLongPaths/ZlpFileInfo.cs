// Stand-in for ZetaLongPaths.ZlpFileInfo (ZetaLongPaths library, not served): a file over
// System.IO.FileInfo.
using System;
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

        /// <summary>The extension with its dot, "" for a dotfile or a bare name.</summary>
        public string Extension => ZlpPathHelper.GetExtension(_info.FullName);

        public long Length => _info.Length;

        /// <summary>Read from and written to the file itself.</summary>
        public DateTime CreationTime
        {
            get => File.GetCreationTime(_info.FullName);
            set => File.SetCreationTime(_info.FullName, value);
        }

        /// <summary>Read afresh; throws when the file can't be reached.</summary>
        public Native.FileAttributes Attributes => (Native.FileAttributes)File.GetAttributes(_info.FullName);
    }
}
