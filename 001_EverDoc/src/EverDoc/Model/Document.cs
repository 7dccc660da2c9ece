using DapperExtensions.Attributes;
using EverDoc.Database;
using EverDocCommons.Model.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZetaLongPaths;

namespace EverDoc.Model
{
    /// <summary>
    /// One file of a data source: the row of table Document (Path is the file's folder, Type a
    /// DocumentType) plus what is read from the file and the tag links. Equal by Guid.
    /// </summary>
    public class Document : IEquatable<Document>
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string DataSourceID { get; set; }
        public int Type { get; set; }
        public int Pages { get; set; }
        public bool PasswordSecured { get; set; }
        public bool Rescan { get; set; }

        /// <summary>
        /// Only held while a password-protected file is opened; never stored.
        /// </summary>
        [DapperIgnore]
        public string Password { get; set; }

        /// <summary>
        /// The file's creation time, read by FromFile and GetMetadata and changed by SetCreationTime.
        /// </summary>
        [DapperIgnore]
        public DateTime CreatedAt { get; set; }

        [DapperIgnore]
        public string FullFilePath => ZlpPathHelper.Combine(Path, Name);

        [DapperIgnore]
        public string ShortFileName => ZlpPathHelper.GetFileNameWithoutExtension(Name);

        /// <summary>
        /// Null until the tags are set from the document-tag dictionary (or for a new document);
        /// callers check AreTagsInitialized.
        /// </summary>
        [DapperIgnore]
        public ObservableCollection<Tag> Tags { get; private set; }

        /// <summary>
        /// A new document for a file on disk, with a new Guid and no tags; null when the file
        /// can't be read.
        /// </summary>
        public static Document FromFile(string fullFilePath, DocumentType documentType)
        {
            try
            {
                var fileInfo = new ZlpFileInfo(fullFilePath);
                return new Document
                {
                    Guid = System.Guid.NewGuid().ToString(),
                    Name = fileInfo.Name,
                    Path = ZlpPathHelper.GetDirectoryPathNameFromFilePath(fileInfo.FullName),
                    Type = (int)documentType,
                    CreatedAt = fileInfo.CreationTime,
                    Tags = new ObservableCollection<Tag>()
                };
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads what is not stored in the database from the file; a missing file keeps the values.
        /// </summary>
        public void GetMetadata()
        {
            if (ZlpIOHelper.FileExists(FullFilePath))
            {
                CreatedAt = new ZlpFileInfo(FullFilePath).CreationTime;
            }
        }

        public bool AreTagsInitialized()
        {
            return Tags != null;
        }

        public void InitTagsFromDictionary(IDictionary<string, IEnumerable<Tag>> documentTags)
        {
            Tags = documentTags != null && documentTags.TryGetValue(Guid, out var tags)
                ? new ObservableCollection<Tag>(tags)
                : new ObservableCollection<Tag>();
        }

        /// <summary>
        /// Renames the file in its folder and then the stored document; false (nothing changed)
        /// when the file can't be renamed.
        /// </summary>
        public bool Rename(string newName)
        {
            try
            {
                ZlpIOHelper.MoveFile(FullFilePath, ZlpPathHelper.Combine(Path, newName), false);
            }
            catch (Exception)
            {
                return false;
            }

            Name = newName;
            DbDocumentOperations.Update(this);
            return true;
        }

        /// <summary>
        /// Sets the file's creation time, which is the document's date.
        /// </summary>
        public void SetCreationTime(DateTime creationTime)
        {
            new ZlpFileInfo(FullFilePath).CreationTime = creationTime;
            CreatedAt = creationTime;
        }

        public void Save()
        {
            DbDocumentOperations.Save(this);
        }

        public bool Equals(Document other)
        {
            return other != null && Guid == other.Guid;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Document);
        }

        public override int GetHashCode()
        {
            return Guid?.GetHashCode() ?? 0;
        }
    }
}
