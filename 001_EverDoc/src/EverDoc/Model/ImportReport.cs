using System.Collections.Generic;
using System.ComponentModel;
using EverDoc.Helpers;
using ZetaLongPaths;

namespace EverDoc.Model
{
    /// <summary>
    /// What an import of dropped files did with each file.
    /// </summary>
    public sealed class ImportReport
    {
        public List<ImportFile> ImportFiles { get; } = new List<ImportFile>();
    }

    /// <summary>
    /// One file of an import: where it came from, where it goes in the library and how it went.
    /// </summary>
    public sealed class ImportFile : INotifyPropertyChanged
    {
        private ImportStatus _status;

        public string FullPath { get; }

        public string DestinationFullPath { get; }

        public string FileName => ZlpPathHelper.GetFileNameFromFilePath(FullPath);

        public ImportStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            }
        }

        public ImportFile(string fullPath, string destinationFullPath, ImportStatus status)
        {
            FullPath = fullPath;
            DestinationFullPath = destinationFullPath;
            _status = status;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
