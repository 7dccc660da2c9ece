/*
 * Models one document source (Dropbox, OneDrive, GoogleDrive, a folder, or the EverDoc library) as
 * a bindable object that holds its documents in an observable collection and persists itself
 * through the database helpers. State drives the integer Enabled flag. Changes to Folder, State
 * and Text raise property-change notifications so bound views refresh. Documents are loaded in
 * bulk by GetFilesFromDatabase or added and removed one at a time. Save inserts the record under a
 * new Guid when the current one is not found, and updates it otherwise.
 */
using AbLog.Commons.Interfaces;
using DapperExtensions.Attributes;
using EverDoc.Database;
using EverDoc.Model.Enums;
using EverDocCommons;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ZetaLongPaths;

namespace EverDoc.Model
{
    public class DataSource : INotifyPropertyChanged
    {
        protected readonly IAbLog _log;
        [DapperIgnore]
        public ObservableCollection<Document> Files { get; protected set; } = new ObservableCollection<Document>();

        private DataSourceState _state;
        public int Enabled
        {
            // Yields 1 for Ready, ScanAbort or Scanning and 0 for every other state, so Disabled
            // reads as 0.
            get => (State == DataSourceState.Ready || State == DataSourceState.ScanAbort || State == DataSourceState.Scanning) ? 1 : 0;
            private set
            {
                // Any nonzero value moves the state to ScanAbort rather than Ready, which still
                // reads back as 1. The State setter already raises Enabled, so this raises it a
                // second time.
                State = (value == 0) ? DataSourceState.Disabled : DataSourceState.ScanAbort;
                OnPropertyChanged(nameof(Enabled));
            }
        }

        [DapperIgnore]
        private string _folder;

        public string Folder
        {
            get => _folder;
            set
            {
                if (_folder != value)
                {
                    _folder = value;
                    OnPropertyChanged(nameof(Folder));
                    // Name returns Folder for folder sources, so bound views must also refresh
                    // Name when Folder changes.
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string Guid { get; set; }
        public bool InitialScan { get; set; }
        public int SourceType { get; set; }

        [DapperIgnore]
        public string Name
        {
            get
            {
                // SourceType is stored as an int. A value with no matching case throws
                // NotSupportedException, so reading Name fails, including inside the log messages
                // of GetFilesFromDatabase.
                DataSourceType dataSourceType = (DataSourceType)SourceType;
                switch (dataSourceType)
                {
                    case DataSourceType.Dropbox:
                        return "Dropbox";
                    case DataSourceType.OneDrive:
                        return "OneDrive";
                    case DataSourceType.GoogleDrive:
                        return "GoogleDrive";
                    case DataSourceType.Ordner:
                        return Folder;
                    case DataSourceType.EverDocLibrary:
                        return "EverDoc";
                    default:
                        throw new NotSupportedException($"{dataSourceType} is not a supported {nameof(DataSourceType)} value");
                }
            }
        }

        [DapperIgnore]
        public DataSourceState State
        {
            get => _state;
            set
            {
                // There is no equality check, so every assignment raises both State and Enabled,
                // even when the value is unchanged.
                _state = value;
                OnPropertyChanged(nameof(State));
                OnPropertyChanged(nameof(Enabled));
            }
        }

        [DapperIgnore]
        private string _text;
        [DapperIgnore]
        public string Text
        {
            get => _text;
            set
            {
                if (_text != value)
                {
                    _text = value;
                    OnPropertyChanged(nameof(Text));
                }
            }
        }

        public DataSource(IAbLog log)
        {
            _log = log;
        }

        /// <summary>
        /// _log stays null here, and the methods that log through _log?. then skip logging.
        /// </summary>
        public DataSource()
        { }

        public void Update()
        {
            // A Guid the database does not know, such as one not yet assigned, is replaced by a
            // fresh one before the insert. Guid therefore changes on the first save.
            if (!DbDataSourceOperations.Exists(Guid))
            {
                Guid = System.Guid.NewGuid().ToString();
                DbDataSourceOperations.Save(_log, this);
            }
            else
            {
                DbDataSourceOperations.Update(this);
            }
        }

        public void AddDocument(Document doc)
        {
            // Duplicates are detected through Document's own equality; an equal document is
            // silently skipped.
            if (!Files.Contains(doc))
            {
                Files.Add(doc);
            }
        }

        public void RemoveDocument(string guid, bool deleteFile = true, bool collectGarbage = true)
        {
            // ToList takes a snapshot so that removing from Files does not break the enumeration.
            // Every document with a matching Guid is removed, and a Guid that matches nothing only
            // leads to the optional collection.
            foreach (var doc in Files.Where(d => d.Guid == guid).ToList())
            {
                Files.Remove(doc);
                if (deleteFile && ZlpIOHelper.FileExists(doc.FullFilePath))
                {
                    try
                    {
                        ZlpIOHelper.DeleteFile(doc.FullFilePath);
                    }
                    catch (Exception e)
                    {
                        // A failed delete is only logged. The document stays removed from Files
                        // and the loop continues.
                        _log?.Error($"Could not delete file: {doc.FullFilePath}", e);
                    }
                }
            }
            if (collectGarbage)
            {
                GC.Collect();
            }
        }

        public void GetFilesFromDatabase(IDictionary<string, IEnumerable<Tag>> documentTags)
        {
            _log?.Info($"Retrieving document infos for data source {Name} from dictionary...");
            // Results are appended directly without AddDocument's Contains check, so documents
            // already present are added again.
            var existingDocs = DbDocumentOperations.FindForSource(this);
            _log?.Info($"Adding {existingDocs.Count()} documents...");
            // Check is called once per document, and its Count and TotalElapsed feed the closing
            // log line.
            var heartbeatLogger = HeartbeatLogger.StartNew(_log, 10000, "Heartbeat: ");
            foreach (var doc in existingDocs)
            {
                doc.GetMetadata();
                // The shared tag dictionary is consulted only for documents whose tags are not yet
                // initialized.
                if (!doc.AreTagsInitialized())
                {
                    doc.InitTagsFromDictionary(documentTags);
                }
                Files.Add(doc);
                heartbeatLogger.Check("Still adding files... ({0} so far)");
            }
            _log?.Info($"Done getting {heartbeatLogger.Count} files from database after {heartbeatLogger.TotalElapsed:mm\\:ss\\.fff}. [{Files.Count} total]");
            GC.Collect();
        }

        public bool HasDocument(string fullFilePath)
        {
            // The comparison ignores case, so "C:\A.pdf" matches "c:\a.pdf".
            return Files.Any(d => d.FullFilePath.Equals(fullFilePath, StringComparison.OrdinalIgnoreCase));
        }

        public void Save()
        {
            // Save and Update are the same operation, so either one takes the insert-or-update
            // path.
            Update();
        }

        [DapperIgnore]
        public event PropertyChangedEventHandler PropertyChanged;

        [DapperIgnore]
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
