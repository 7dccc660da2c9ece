/*
 * Keeps a saved map from hOOt full-text document numbers to document file paths. The map is stored
 * as JSON in the Index folder under the application's local data path, with a backup copy beside
 * it. Load builds an instance from the main file, falls back to copying the backup over it, and
 * returns null if neither works. Reset instead rebuilds the file from a document list and index
 * lookups, and leaves any loaded instance alone. Each instance query and change runs under one
 * static lock, and path matches ignore case; AddDocument and RemoveDocuments save at once, while
 * RenameDocument, MoveDocumentFolder and RemoveDocument change only memory until Save runs.
 */
using AbCommons;
using AbCommons.Helper;
using AbCommons.Models;
using AbLog.Commons.Interfaces;
using EverDoc.Helpers;
using EverDoc.Model.Exceptions;
using EverDoc.Services;
using hOOt;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ZetaLongPaths;

namespace EverDoc.Model
{
    public sealed class HootMap
    {
        /// <summary>
        /// Maps the document number the hOOt index gives to the document's full path; it is filled
        /// once from the JSON file in the constructor.
        /// </summary>
        private readonly Dictionary<int, string> _dictionary;
        private readonly IAbLog _log;
        private readonly AppInformation _appInformation;
        private readonly EverDocEnvironmentService _everDocEnvironmentService;
        /// <summary>
        /// Path of the main map file; Save writes here, and the backup is copied from it.
        /// </summary>
        private readonly string _fullPath;
        private static readonly string _indexFolderName = @"Index";
        private static readonly string _fileName = @"hm.json";
        private static readonly string _backupFileName = @"hmb.json";
        /// <summary>
        /// Taken only inside _mapLock during Load.
        /// </summary>
        private static readonly object _loadingLock = new object();
        /// <summary>
        /// Static, so one lock covers every instance and Load. Monitor locks are reentrant, which
        /// lets AddDocument, RenameDocument and RemoveDocuments call RemoveDocument and Save while
        /// already holding it.
        /// </summary>
        private static readonly object _mapLock = new object();

        private HootMap(IAbLog log, AppInformation appInformation, EverDocEnvironmentService everDocEnvironmentService, string fullPath)
        {
            _log = log;
            _appInformation = appInformation;
            _everDocEnvironmentService = everDocEnvironmentService;
            _fullPath = fullPath;
            // Any read or deserialization exception leaves the constructor unhandled; Load catches
            // it and tries the backup.
            _dictionary = SerializationHelper.JsonDeserializeFromFile<Dictionary<int, string>>(_fullPath);

            // A null result becomes an exception so that Load treats it like a read failure and
            // takes the same backup path.
            if (_dictionary == null)
            {
                throw new HootMapException("Dictionary is null");
            }
        }

        /// <summary>
        /// Writes a new map file built from the documents' paths and their index numbers, without
        /// taking _mapLock. A loaded instance keeps its old dictionary until Load runs again, and
        /// failures are only logged.
        /// </summary>
        public static void Reset(IAbLog log, AppInformation appInformation, Hoot index, IEnumerable<Document> documents)
        {
            log?.Info("Creating new HootMap.");
            var path = ZlpPathHelper.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(appInformation), _indexFolderName, _fileName);

            try
            {
                var newDictionary = new Dictionary<int, string>();
                var fullPaths = documents.Select(d => d.FullFilePath);

                foreach (var fullPath in fullPaths)
                {
                    int docNr = index.GetDocumentNumber(fullPath);

                    // -1 from the index means the path has no full-text entry, so it is left out
                    // of the map.
                    if (docNr == -1)
                    {
                        log?.Info($"Document is missing from full text ({fullPath})");
                        continue;
                    }

                    // When two paths get the same number, the later one wins: 7→a.pdf followed by
                    // 7→b.pdf leaves 7→b.pdf. A repeat of the same path that differs only in case
                    // keeps the first spelling.
                    if (newDictionary.ContainsKey(docNr))
                    {
                        var existingPath = newDictionary[docNr];

                        if (!existingPath.Equals(fullPath, StringComparison.OrdinalIgnoreCase))
                        {
                            log?.Info($"Document with #{docNr} already existing. Document {existingPath} replaced with {fullPath}");
                            newDictionary[docNr] = fullPath;
                        }
                    }
                    else
                    {
                        newDictionary.Add(docNr, fullPath);
                    }
                }

                SerializationHelper.JsonSerializeToFile(newDictionary, path);
            }
            catch (Exception ex)
            {
                log?.Error("Error while creating new HootMap.", ex);
            }
        }

        /// <summary>
        /// Returns false and changes nothing for -1; otherwise maps number to fullPath and saves
        /// the whole map to disk.
        /// </summary>
        public bool AddDocument(int number, string fullPath)
        {
            lock (_mapLock)
            {
                if (number == -1)
                {
                    return false;
                }

                // A path already mapped under some number is first dropped from the library index
                // and the map, so it ends up under the new number only.
                if (_dictionary.ContainsValue(fullPath, StringComparison.OrdinalIgnoreCase))
                {
                    RemoveDocument(_everDocEnvironmentService.LibraryIndex, fullPath);
                }

                // If number is already a key for another path, Add throws and the catch overwrites
                // that entry after logging a warning.
                try
                {
                    _dictionary.Add(number, fullPath);
                }
                catch (ArgumentException ex)
                {
                    _log?.Warn($"Replacing entry '{number}' with document: {fullPath}", ex);
                    _dictionary.Remove(number);
                    _dictionary.Add(number, fullPath);
                }

                Save();
                return true;
            }
        }

        public string GetPath(int number)
        {
            lock (_mapLock)
            {
                if (number == -1 || !_dictionary.ContainsKey(number))
                {
                    return null;
                }

                return _dictionary[number];
            }
        }

        /// <summary>
        /// Returns -1 for a blank path or one not in the map; otherwise returns the first key whose
        /// path matches, ignoring case.
        /// </summary>
        public int GetNumber(string path)
        {
            lock (_mapLock)
            {
                if (string.IsNullOrWhiteSpace(path) || !_dictionary.ContainsValue(path, StringComparison.OrdinalIgnoreCase))
                {
                    return -1;
                }

                try
                {
                    var keyValuePair = _dictionary.FirstOrDefault(x => x.Value.Equals(path, StringComparison.OrdinalIgnoreCase));

                    return keyValuePair.Key;
                }
                catch (ArgumentNullException argNullEx)
                {
                    _log.Error("Error on retrieving number for path: " + path, argNullEx);
                    return -1;
                }
            }
        }

        /// <summary>
        /// Keeps the document's number and swaps only its path; returns false if oldFullPath is not
        /// mapped. The change is not saved here.
        /// </summary>
        public bool RenameDocument(string oldFullPath, string newFullPath)
        {
            lock (_mapLock)
            {
                if (!_dictionary.ContainsValue(oldFullPath, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                var key = _dictionary.FirstOrDefault(x => x.Value.Equals(oldFullPath, StringComparison.OrdinalIgnoreCase)).Key;

                // A mapping of the new path under another number is dropped from the index and the
                // map first, as in AddDocument, so the path keeps one key.
                if (!oldFullPath.Equals(newFullPath, StringComparison.OrdinalIgnoreCase) && _dictionary.ContainsValue(newFullPath, StringComparison.OrdinalIgnoreCase))
                {
                    RemoveDocument(_everDocEnvironmentService.LibraryIndex, newFullPath);
                }

                _dictionary.Remove(key);
                _dictionary[key] = newFullPath;

                return true;
            }
        }

        /// <summary>
        /// Rewrites each path that starts with sourcePath, putting targetPath in its place and
        /// ignoring case. For example, source C:\Docs and target D:\Arch turn C:\Docs\a.pdf into
        /// D:\Arch\a.pdf under the same number. Returns true even when nothing matched, and does
        /// not save.
        /// </summary>
        public bool MoveDocumentFolder(string sourcePath, string targetPath)
        {
            lock (_mapLock)
            {
                // ToList takes a snapshot, because changing the dictionary while enumerating it
                // would throw.
                var entriesToMove = _dictionary.Where(x => x.Value.StartsWith(sourcePath, StringComparison.OrdinalIgnoreCase)).ToList();

                foreach (var entryToMove in entriesToMove)
                {
                    _dictionary.Remove(entryToMove.Key);
                    var newPath = entryToMove.Value.Replace(sourcePath, targetPath, StringComparison.OrdinalIgnoreCase);
                    _dictionary[entryToMove.Key] = newPath;
                }

                return true;
            }
        }

        /// <summary>
        /// Removes the document from the given full-text index first and then from the map; returns
        /// false if the path is not mapped. Not saved here.
        /// </summary>
        public bool RemoveDocument(Hoot index, string fullPath)
        {
            lock (_mapLock)
            {
                if (!_dictionary.ContainsValue(fullPath, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                int docNumber = _dictionary.FirstOrDefault(x => x.Value.Equals(fullPath, StringComparison.OrdinalIgnoreCase)).Key;
                index.RemoveDocument(docNumber);
                _dictionary.Remove(docNumber);
                return true;
            }
        }

        /// <summary>
        /// Paths not in the map are skipped, and one Save runs after all removals.
        /// </summary>
        public void RemoveDocuments(Hoot index, List<string> files)
        {
            lock (_mapLock)
            {
                foreach (var file in files)
                {
                    RemoveDocument(index, file);
                }

                Save();
            }
        }

        /// <summary>
        /// Returns null when the main file fails to load and the backup is missing or fails too, so
        /// callers must check the result.
        /// </summary>
        internal static HootMap Load(IAbLog log, AppInformation appInformation, EverDocEnvironmentService everDocEnvironmentService)
        {
            log?.Info("Loading HootMap.");

            lock (_mapLock)
            {
                lock (_loadingLock)
                {
                    var path = ZlpPathHelper.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(appInformation), _indexFolderName, _fileName);

                    try
                    {
                        return new HootMap(log, appInformation, everDocEnvironmentService, path);
                    }
                    catch (Exception ex)
                    {
                        log?.Error("Error while loading HootMap.", ex);

                        if (ZlpIOHelper.FileExists(ZlpPathHelper.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(appInformation), _indexFolderName, _backupFileName)))
                        {
                            try
                            {
                                log?.Info("Restoring from backup now.");
                                // The backup overwrites the main file before the second read, so
                                // later Saves start from the restored contents.
                                RestoreBackup(appInformation, path);
                                return new HootMap(log, appInformation, everDocEnvironmentService, path);
                            }
                            catch (Win32Exception win32Ex)
                            {
                                log?.Error("Error while restoring HootMap backup.", win32Ex);
                                return null;
                            }
                            catch (Exception restoreEx)
                            {
                                log?.Error("Error while restoring HootMap backup.", restoreEx);
                                return null;
                            }
                        }
                        else
                        {
                            log?.Info("No backup found.");
                            return null;
                        }
                    }
                }
            }
        }

        private static void RestoreBackup(AppInformation appInformation, string fullPath)
        {
            ZlpIOHelper.CopyFile(ZlpPathHelper.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(appInformation), _indexFolderName, _backupFileName), fullPath, true);
        }

        /// <summary>
        /// Serializes the map under the lock; with backup true it then copies the freshly written
        /// main file over the backup. Errors are logged, not thrown.
        /// </summary>
        internal void Save(bool backup = false)
        {
            _log?.Info("Saving HootMap to disk.");

            try
            {
                lock (_mapLock)
                {
                    SerializationHelper.JsonSerializeToFile(_dictionary, _fullPath);
                }

                if (backup)
                {
                    _log?.Info("Updating HootMap backup file.");
                    var backupPath = ZlpPathHelper.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(_appInformation), _indexFolderName, _backupFileName);
                    ZlpIOHelper.CopyFile(_fullPath, backupPath, true);
                }
            }
            catch (Exception ex)
            {
                _log?.Error("Error while saving HootMap.", ex);
            }
        }
    }
}
