/*
 * Loads and keeps the application's in-memory state: data sources, tags, text processors and the
 * Hoot full-text index with its path map. It also keeps that state in step with the SQLite
 * database when tags, documents or data sources change. Autofac calls Start once the container is
 * built. Start runs Initialize, which builds everything and throws
 * EverDocInitializationFailedException if the index or map cannot be set up. After that it
 * subscribes to tag messages, so the handlers never see unset collections. Most public methods
 * assume Start has already completed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AbCommons.Helper;
using AbCommons.Models;
using AbCommons.ViewModels;
using AbDefault;
using AbLog.Commons.Interfaces;
using Autofac;
using DapperExtensions;
using DapperExtensions.Sql;
using Easy.MessageHub;
using EverDoc.Database;
using static EverDoc.Database.DbBaseRepository;
using EverDoc.Helpers;
using EverDoc.Model;
using EverDoc.Model.Enums;
using EverDoc.Model.Exceptions;
using EverDoc.Model.Messages;
using EverDoc.Models.StaticDataSources;
using EverDocCommons.Model.Enums;
using EverDocEnvironment.Helper;
using EverDocEnvironment.Models;
using hOOt;
using ZetaLongPaths;
using EverDoc.Properties;
using Document = EverDoc.Model.Document;

namespace EverDoc.Services
{
    public sealed class EverDocEnvironmentService : IStartable
    {
        private readonly IAbLog _log;
        private readonly IMessageHub _messageHub;
        private readonly AppInformation _appInformation;

        public ObservableCollection<DataSource> DataSources { get; private set; }
        public ObservableCollection<Tag> Tags { get; private set; }
        public TextProcessors TextProcessors { get; private set; }
        public Hoot LibraryIndex { get; private set; }
        public HootMap LibraryMap { get; private set; }
        public MicrosoftOfficeEnvironment MicrosoftOfficeEnvironment { get; private set; }
        public OpenLibreOfficeEnvironment OpenLibreOfficeEnvironment { get; private set; }

        /// <summary>
        /// Counts files over every data source that is not Disabled. Before Start, DataSources is
        /// null and Where throws, so 0 is returned.
        /// </summary>
        public int SumOfAllFiles
        {
            get
            {
                try
                {
                    return DataSources.Where(ds => ds.State != DataSourceState.Disabled).Sum(ds => ds.Files.Count);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public EverDocEnvironmentService(IAbLog log, IMessageHub messageHub, AppInformation appInformation)
        {
            _log = log;
            _messageHub = messageHub;
            _appInformation = appInformation;
        }

        /// <summary>
        /// Initialize must come first, because the message handlers use Tags and DataSources.
        /// </summary>
        public void Start()
        {
            Initialize();
            SubscribeToMessages();
        }

        private void SubscribeToMessages()
        {
            _messageHub.Subscribe<DeleteTag>(DeleteTag);
            _messageHub.Subscribe<RenameTag>(rt => RenameTag(rt.TagViewModel.Tag, rt.NewName));

            _messageHub.Subscribe<ChangeTagColor>(ctc => ChangeTagColor(ctc.TagViewModel.Tag, ctc.Color));
        }

        /// <summary>
        /// Order matters here. The SQL dialect is set before any DapperExtensions call. The Hoot
        /// index must exist before the map is reset or loaded. Both must exist before
        /// CheckDocumentsForFullText reads them.
        /// </summary>
        private void Initialize()
        {
	        App.SplashScreen.AddMessage(AbstractApplication.Language.GetTranslation("EverDoc.SplashScreen.InitEverDocEnvironment"));

            // Default Dapper/DapperExtensions to use SQLite
            DapperExtensions.DapperExtensions.SqlDialect = new SqliteDialect();
            DbHelper.PerformDbCheck(_log, _appInformation.Version);

            _log?.Info("Check Microsoft Office installation");
            MicrosoftOfficeEnvironment = new MicrosoftOfficeEnvironment(_log);

            _log?.Info("Check OpenOffice/LibreOffice installation");
            OpenLibreOfficeEnvironment = new OpenLibreOfficeEnvironment(_log, ApplicationPathHelper.GetApplicationPath());

            // Supported types are the union of both office suites, so a type offered by both
            // appears once.
            TextProcessors = new TextProcessors(MicrosoftOfficeEnvironment.SupportedFileTypes.Union(OpenLibreOfficeEnvironment.SupportedFileTypes));

            _log?.Info("Initializing Hoot index...");
            if (!InitializeHootIndex())
            {
                throw new EverDocInitializationFailedException(InitializationFailedReason.HootIndex);
            }

            List<DataSource> listOfDataSources = new List<DataSource>();
	        // A single tag lookup is loaded once and shared by every data source built below.
	        IDictionary<string, IEnumerable<Tag>> taggedDocuments = DbDocumentTagsOperations.GetDocumentTagsAsDictionary(_log);

            // Add static data sources at the beginning of the list
            listOfDataSources.Add(new StaticDataSource(_log, DataSourceType.Dropbox, taggedDocuments));
            listOfDataSources.Add(new StaticDataSource(_log, DataSourceType.OneDrive, taggedDocuments));
            listOfDataSources.Add(new StaticDataSource(_log, DataSourceType.GoogleDrive, taggedDocuments));
            listOfDataSources.Add(new EverDocLibraryDataSource(_log, taggedDocuments));

	        _log?.Info("Gathering DB data sources...");
	        foreach (DataSource source in DbDataSourceOperations.All(_log))
            {
				// A source whose folder is missing is still listed, but only marked FolderNotFound
				// and not loaded from the database.
				if (!ZlpIOHelper.DirectoryExists(source.Folder))
				{
					source.State = DataSourceState.FolderNotFound;
				}
				else
				{
					source.GetFilesFromDatabase(taggedDocuments);
				}

				listOfDataSources.Add(source);
            }
            // The whole list, static sources included, is ordered by the name comparer before it
            // is exposed.
            listOfDataSources.Sort(new DataSourceNameComparer());

            DataSources = new ObservableCollection<DataSource>(listOfDataSources);

            _log?.Info($"Initialized {DataSources.Count} data sources.");

            _log?.Info("Gathering tags from DB...");
            Tags = new ObservableCollection<Tag>();

            foreach (Tag tag in DbTagOperations.All())
            {
                Tags.Add(tag);
            }

            _log?.Info($"Initialized {Tags.Count} tags.");
            
            // Load hoot map of document file paths (index no. => file path)
            LibraryMap = HootMap.Load(_log, _appInformation, this);
            if (LibraryMap == null)
            {
                HootMap.Reset(_log, _appInformation, LibraryIndex, DbDocumentOperations.All());
                LibraryMap = HootMap.Load(_log, _appInformation, this);
                if (LibraryMap == null)
                {
                    _log?.Info("HootMap could not be created. Throwing exception...");
                    throw new EverDocInitializationFailedException("HootMap could not be created", InitializationFailedReason.HootMap);
                }
            }

            //  Check if full text is already performed for all documents, if not, set Rescan flag for later processing.
            CheckDocumentsForFullText();

            // Remove orphaned image previews files from file system
            ImageHelper.CleanUp();

            // Remove orphaned tags and tag links
            DbDocumentTagsOperations.Cleanup(_log);

            // Check for INI files in printer data source
            DataSource printerDataSource = DataSources.FirstOrDefault(ds => ds.SourceType == (int) DataSourceType.EverDocLibrary);
            PrinterHelper.CleanupIniFiles(_log, printerDataSource?.Folder);
        }

        private bool InitializeHootIndex()
        {
	        // The two index file paths are passed to the file operation helper together with the
	        // construction of the index.
	        string[] indexFiles = new[] { "log.txt", "files.mgidx" }.Select(f => ZlpPathHelper.Combine(AppConstants.IndexDirectory, f)).ToArray();
			return FileOperationHelper.PerformFileOperation(() =>
			{
				LibraryIndex = new Hoot(AppConstants.IndexDirectory, "documents", true);
				_log?.Info("Hoot index successfully initialized.");
			}, _log, "Failed to init Hoot.", 5, indexFiles);
        }

        /// <summary>
        /// A document counts as indexed when the index or, as a fallback, the map knows its path
        /// (both report -1 when they don't). For example, a path missing from both is flagged
        /// Rescan and saved, so it is indexed later.
        /// </summary>
        private void CheckDocumentsForFullText()
        {
            IEnumerable<Document> allDocuments = DbDocumentOperations.All();
            _log?.Info("Verifying that documents are all indexed for full text search...");

            foreach (Document document in allDocuments)
            {
                int docNumberByPath = LibraryIndex.GetDocumentNumber(document.FullFilePath);
				if (docNumberByPath == -1)
				{
					docNumberByPath = LibraryMap.GetNumber(document.FullFilePath);
				}
                if (docNumberByPath == -1)
                {
                    _log?.Info($"Rescan document for LibraryIndex. ({document.FullFilePath})");
                    document.Rescan = true;
                    DbDocumentOperations.Update(document);
                }
            }

            // Count() enumerates the result of DbDocumentOperations.All() a second time.
            _log?.Info($"Done performing full text checks for {allDocuments.Count()} documents.");
        }

        public void RefreshTagCounts()
        {
            if (Tags == null)
            {
                return;
            }
	        using (var conn = SqLiteBaseRepository.SimpleDbConnection())
	        {
		        RefreshTagCounts(conn);
	        }
        }

        /// <summary>
        /// Reads every document–tag link once and counts in memory. A tag whose Guid appears in
        /// three links gets UsageCount 3, and a tag with no links gets 0.
        /// </summary>
        private void RefreshTagCounts(System.Data.SQLite.SQLiteConnection conn)
        {
            if (Tags == null)
            {
                return;
            }

            _log?.Info($"Refreshing counts of {Tags.Count} tags...");

            var all = conn.GetList<DocumentTags>();
            foreach (Tag tag in Tags)
            {
                tag.UsageCount = all.Count(dt => dt.TagID == tag.Guid);
            }

            _log?.Info("Done refreshing tag counts.");
        }

        /// <summary>
        /// Returns false when the document has no tag list or already holds a tag with the same
        /// Guid. Otherwise the database row is written before the in-memory list changes.
        /// </summary>
        public bool AddTagToDocument(Document document, Tag tag)
        {
			if (document.Tags != null && !document.Tags.Any(t => t.Guid == tag.Guid))
            {
                DbDocumentTagsOperations.Insert(document, tag);
                document.Tags.Add(tag);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true whenever the document has a tag list, even if every tag was already
        /// present.
        /// </summary>
        public bool AddTagsToDocument(Document document, IEnumerable<Tag> tags)
        {
            if (document.Tags != null)
            {
                using (var conn = SqLiteBaseRepository.SimpleDbConnection())
                {
                    InternalAddTagsToDocument(_log, document, tags, conn);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Duplicates are matched by Guid against the growing document.Tags. A tag listed twice in
        /// tags is therefore linked only once.
        /// </summary>
        private static void InternalAddTagsToDocument(IAbLog log, Document document, IEnumerable<Tag> tags, System.Data.SQLite.SQLiteConnection conn)
        {
            foreach (Tag tag in tags)
            {
                if (document.Tags.Any(t => t.Guid == tag.Guid))
                {
                    log?.Info($"Tag/Doc association (by Tag GUID) already exists: [{tag.Name}] <= {document.Name}");
                    continue;
                }

                try
                {
					DbDocumentTagsOperations.Insert(document, tag, conn);
				}
				catch (System.Data.SQLite.SQLiteException sqle) when (sqle.ErrorCode == (int)System.Data.SQLite.SQLiteErrorCode.Constraint)
				{
					log?.Error($"Tag/Doc association already exists in database: [{tag.Name}] <= {document.Name}", sqle);
				}
                document.Tags.Add(tag);
            }
        }

        /// <summary>
        /// All documents share one connection. Documents without a tag list are skipped and not
        /// passed to the heartbeat check.
        /// </summary>
        public void AddTagsToDocuments(IEnumerable<Document>  documents, IEnumerable<Tag> tags)
        {
            using (var conn = SqLiteBaseRepository.SimpleDbConnection())
            {
                HeartbeatLogger hbl = HeartbeatLogger.StartNew(_log, 10*1000);
                foreach (Document document in documents)
                {
                    if (document.Tags != null)
                    {
						InternalAddTagsToDocument(_log, document, tags, conn);
                        hbl.Check("Still adding tags to documents ({0} so far)...");
                    }
                }
                _log?.Info($"Done adding tags to {hbl.Count} documents after {hbl.TotalElapsed:mm\\:ss\\.fff}.");
            }
        }

        /// <summary>
        /// Creates a folder source marked for an initial scan. It is added in memory, saved, and
        /// then linked to the given tags. Returns its new Guid, or null if that Guid is already
        /// taken.
        /// </summary>
        public string AddDataSource(string path, List<Tag> tagsToAdd)
        {
	        var newDataSource = new DataSource(_log)
	        {
		        SourceType = (int) DataSourceType.Ordner,
		        Folder = path,
		        Guid = Guid.NewGuid().ToString(),
		        State = DataSourceState.Ready,
		        InitialScan = true
	        };

            if (DataSources.All(ds => ds.Guid != newDataSource.Guid))
            {
                DataSources.Add(newDataSource);
                DbDataSourceOperations.Save(_log, newDataSource);
                DbDataSourceTagsOperations.Insert(newDataSource, tagsToAdd);
                return newDataSource.Guid;
            }

            return null;
        }

        public void RemoveDataSource(DataSource source)
        {
            // Matches by Guid, and refuses when the argument's exact runtime type is
            // StaticDataSource. The source, its database row, its documents and their index/map
            // entries are then removed.
            if (DataSources.Any(ds => ds.Guid == source.Guid && source.GetType() != typeof(StaticDataSource)))
            {
                DataSources.Remove(source);
                DbDataSourceOperations.Remove(source);
                DbDocumentOperations.Remove(source.Files);
                LibraryMap.RemoveDocuments(LibraryIndex, source.Files.Select(d => d.FullFilePath).ToList());
            }

            // Perform garbage collection after removing data source to remove HootNative
            // locks on files (LibraryIndex.GetDocumentNumber...())
            GC.Collect();
        }

        /// <summary>
        /// Throws InvalidOperationException when no source has that Guid.
        /// </summary>
        public DataSource GetDataSourceByGuid(string guid)
        {
            return DataSources.First(ds => ds.Guid == guid);
        }

        private static void RenameTag(Tag tag, string newName)
		{
            DbTagOperations.Rename(tag, newName);
        }

        private static void ChangeTagColor(Tag tag, string newColor)
        {
            DbTagOperations.ChangeColor(tag, newColor);
        }

        /// <summary>
        /// Handles DeleteTag messages. Documents are changed only when both the tag row and all its
        /// document links were removed from the database. Failures are logged and leave the
        /// in-memory state as it was.
        /// </summary>
        private void DeleteTag(DeleteTag message)
        {
            Tag tag = message.Tag;

            // Contains uses Tag equality, while the document search below matches by Guid.
            if (Tags.Contains(tag))
            {
                _log?.Info($"Removing [{tag.Name}] from Tag database...");
                if (DbTagOperations.Remove(_log, tag))
                {
                    _log?.Info($"Removing [{tag.Name}] from memory...");
                    Tags.Remove(tag);
                    _log?.Info($"Removing [{tag.Name}] from all documents in database...");
                    if (DbDocumentTagsOperations.RemoveTagFromAllDocuments(_log, tag))
                    {
                        _log?.Info($"Removing [{tag.Name}] from all Document models...");
                        foreach (DataSource ds in this.DataSources)
                        {
                            foreach (Document document in ds.Files.Where(d => d.Tags != null && d.Tags.Any(t => t.Guid == tag.Guid)))
                            {
                                document.Tags.Remove(tag);
                            }
                        }
                        _log?.Info($"Finished removing [{tag.Name}] from Document models.");
                        // To invoke refresh in CollectionView
                        BaseViewModel.InvokePropertyChangedStatic(nameof(DataSource.Files));
                    }
                }
                else
                {
                    _log?.Info($"Failed to remove [{tag.Name}] from Tag database.");
                }
            }
            else
            {
                _log?.Info($"Cannot delete unknown tag [{tag?.Name}].");
            }
        }

        /// <summary>
        /// The tag reaches the in-memory list only if the database insert succeeds. A tag already
        /// in the list is ignored.
        /// </summary>
        public void AddTag(Tag tag)
        {
            if (!Tags.Contains(tag))
            {
                if (DbTagOperations.Insert(_log, tag))
                {
                    Tags.Add(tag);
                }
            }
        }

        /// <summary>
        /// Looks up the owning source by the document's DataSourceID and does nothing if none
        /// matches.
        /// </summary>
        public void RemoveDocument(Document document, bool deleteFile = true, bool removeTagLinks = true)
        {
            DataSource dataSource = DataSources.FirstOrDefault(ds => ds.Guid == document.DataSourceID);
            if (dataSource != null)
            {
                RemoveDocument(dataSource, document, deleteFile, removeTagLinks);
            }
        }

        /// <summary>
        /// Opens a connection for a single removal. Callers removing many documents can use the
        /// overload that takes a connection.
        /// </summary>
        public void RemoveDocument(DataSource dataSource, Document document, bool deleteFile = true, bool removeTagLinks = true)
        {
            using (var conn = SqLiteBaseRepository.SimpleDbConnection())
            {
                RemoveDocument(conn, dataSource, document, deleteFile, removeTagLinks);
            }
        }

        /// <summary>
        /// The document is taken out of its source first (which may delete the file, depending on
        /// deleteFile and collectGarbage). It is then removed from the map and index, then from the
        /// database. Its tag links are removed last, and only when removeTagLinks is set.
        /// </summary>
        public void RemoveDocument(System.Data.SQLite.SQLiteConnection conn, DataSource dataSource, Document document, bool deleteFile = true, bool removeTagLinks = true, bool collectGarbage = true)
        {
			_log?.Info($"Removing file \"{document.FullFilePath}\" from data source \"{dataSource.Name}\"...");
            dataSource.RemoveDocument(document.Guid, deleteFile, collectGarbage);
            LibraryMap.RemoveDocument(LibraryIndex, document.FullFilePath);
            DbDocumentOperations.Remove(document, conn);
            if (removeTagLinks)
            {
                DbDocumentTagsOperations.RemoveAllTagsFromDocument(_log, document, conn);
            }
        }

        /// <summary>
        /// Matches by Guid and removes the instance actually held in the document's list. Returns
        /// false when the list is null or the tag is absent.
        /// </summary>
        public bool RemoveTagFromDocument(Document document, Tag tag)
        {
            var tagToRemove = document.Tags?.FirstOrDefault(t => t.Guid == tag.Guid);
            if (tagToRemove != null)
            {
                DbDocumentTagsOperations.Remove(_log, document, tag);
                document.Tags.Remove(tagToRemove);
                return true;
            }

            return false;
        }

        /// <summary>
        /// documents is enumerated twice: once to count for the log and once in the loop. Every
        /// link row is deleted on one shared connection before each in-memory list is cleared.
        /// </summary>
        public void RemoveAllTagsFromDocuments(IEnumerable<Document> documents)
        {
            using (var conn = SqLiteBaseRepository.SimpleDbConnection())
            {
                _log?.Info($"Removing all tags from {documents.Count()} documents...");

                HeartbeatLogger hbl = HeartbeatLogger.StartNew(_log, 10*1000);
                foreach (Document document in documents)
                {
					DbDocumentTagsOperations.RemoveAllTagsFromDocument(_log, document, conn);
                    document.Tags.Clear();
                    hbl.Check("Still removing tags from documents ({0} documents so far)...");
                }
                _log?.Info($"Done removing tags from documents after {hbl.TotalElapsed:mm\\:ss\\.fff}.");
            }
        }
    }
}
