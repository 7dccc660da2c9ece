/*
 * Manages the DocumentTags link table, where each row pairs a document Guid with a tag Guid and
 * carries its own Guid. It offers single-link inserts and removals, bulk removals by document or
 * by tag, an orphan cleanup that drops links to a missing document or tag, and a builder that
 * groups all links into a document-to-tags dictionary. The public removals log failures and return
 * false instead of throwing. Overloads taking a SQLiteConnection let callers batch work on one
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using AbLog.Commons.Interfaces;
using Dapper;
using DapperExtensions;
using EverDoc.Model;

namespace EverDoc.Database
{
    public static class DbDocumentTagsOperations
    {
        public static void Insert(Document doc, Tag tag)
        {
            using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
            {
                try
                {
                    // Inserts only when no link for this document and tag pair exists yet, so
                    // repeated calls leave a single row.
                    if (conn.Count<DocumentTags>(new {DocumentID = doc.Guid, TagID = tag.Guid}) == 0)
                    {
                        Insert(doc, tag, conn);
                    }
                }
                catch (KeyNotFoundException)
                {
                    // no key exists, this is okay
                    Insert(doc, tag, conn);
                }
            }
        }

        public static void Insert(Document doc, Tag tag, SQLiteConnection conn)
        {
            // Each link gets a freshly generated Guid as its own key; this overload does no
            // duplicate check.
            conn.Insert(new DocumentTags {DocumentID = doc.Guid, TagID = tag.Guid, Guid = Guid.NewGuid().ToString()});
        }

        public static bool RemoveAllTagsFromDocument(IAbLog log, Document doc)
        {
            using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
            {
                return RemoveAllTagsFromDocument(log, doc, conn);
            }
        }

        public static bool RemoveAllTagsFromDocument(IAbLog log, Document doc, SQLiteConnection conn)
        {
            try
            {
                // Returns the result of the DapperExtensions delete; an exception is logged and
                // turns into false.
                return conn.Delete<DocumentTags>(new {DocumentID = doc.Guid});
            }
            catch (Exception e)
            {
                log?.Error("Error deleting tags from '" + doc.Name + "' in database.", e);
            }

            return false;
        }

        public static bool RemoveTagFromAllDocuments(IAbLog log, Tag tag)
        {
            using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
            {
                try
                {
                    // Removes every link to this tag, across all documents.
                    return conn.Delete<DocumentTags>(new {TagID = tag.Guid});
                }
                catch (Exception e)
                {
                    log?.Error("Error deleting all references to [" + tag.Name + "] in database.", e);
                }

                return false;
            }
        }


        public static bool Remove(IAbLog log, Document doc, Tag tag)
        {
            using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
            {
                try
                {
                    // Removes only the link for this one document and tag pair.
                    return conn.Delete<DocumentTags>(new {DocumentID = doc.Guid, TagID = tag.Guid});
                }
                catch (Exception e)
                {
                    log?.Error("Error deleting [" + tag.Name + "] from '" + doc.Name + "' in database.", e);
                    return false;
                }
            }
        }

        public static void Cleanup(IAbLog log)
        {
            using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
            {
                try
                {
                    // Loads every link first; the two sets below come from the same connection.
                    var documentTags = conn.GetList<DocumentTags>();

                    log?.Info("Gathering tagged documents...");
                    // The inner join keeps only documents that exist and have at least one link,
                    // so a link whose DocumentID has no Document row is absent from this set.
                    var docs = new HashSet<string>(conn.Query<string>(
                        "SELECT DISTINCT d.Guid FROM Document AS d JOIN DocumentTags dt ON d.Guid = dt.DocumentID"));

                    log?.Info("Gathering used tags...");
                    // The same applies to tags: a link whose TagID has no Tag row is absent from
                    // this set.
                    var tags = new HashSet<string>(conn.Query<string>(
                        "SELECT DISTINCT t.Guid FROM Tag AS t JOIN DocumentTags dt ON t.Guid = dt.TagID"));

                    log?.Info(string.Format("Performing cleanup on {0} document <-> tag associations in database...", documentTags.Count()));
                    foreach (var dt in documentTags)
                    {
                        // if the document does not exist, delete it
                        if (!docs.Contains(dt.DocumentID))
                        {
                            // Example: a link with DocumentID "d9", where no Document row "d9"
                            // exists, is deleted here.
                            conn.Delete<DocumentTags>(new {dt.Guid});
                        }

                        // if the tag does not exist, delete it
                        if (!tags.Contains(dt.TagID))
                        {
                            // Each link is tested for both its document and its tag, and a missing
                            // one on either side removes it.
                            conn.Delete<DocumentTags>(new {dt.Guid});
                        }
                    }

                    log?.Info("Done cleaning up document <-> tags associations in database.");
                }
                catch (Exception e)
                {
                    // Any failure ends the loop, and links already deleted stay deleted.
                    log?.Error(e);
                }
            }
        }

        /// <summary>
        /// Builds a map from document Guid to tags. Sorting by DocumentID makes each document's
        /// links contiguous, so a single pass closes a group whenever the ID changes, and the final
        /// group is added after the loop. Example: links (A,t1),(B,t3),(A,t2) sort to A,A,B and
        /// give {A:[t1,t2], B:[t3]}.
        /// </summary>
        internal static IDictionary<string, IEnumerable<Tag>> GetDocumentTagsAsDictionary(IAbLog log)
        {
            var dict = new Dictionary<string, IEnumerable<Tag>>();

            using (var conn = DbBaseRepository.SqLiteBaseRepository.SimpleDbConnection())
            {
                log?.Info("Fetching document-tag associations...");
                var all = conn.GetList<DocumentTags>().OrderBy(dt => dt.DocumentID);
                log?.Info("Fetching tags and turning them into dictionary...");
                // Tag lookup keyed by Guid; ToDictionary throws if two tags share a Guid.
                var tags = conn.GetList<Tag>().ToDictionary(t => t.Guid, t => t);
                log?.Info("Building dictionary of document-tag associations...");

                // The empty starting ID is never added, because docTags is still empty at the
                // first switch.
                var currentDocumentID = string.Empty;
                var docTags = new List<Tag>();
                foreach (var dt in all)
                {
                    try
                    {
                        if (currentDocumentID != dt.DocumentID)
                        {
                            if (docTags.Count > 0)
                                dict.Add(currentDocumentID, docTags);

                            currentDocumentID = dt.DocumentID;
                            docTags = new List<Tag>();
                        }

                        // A TagID with no Tag row makes the indexer throw, and the catch logs the
                        // error and skips just that link. The group switch above has already
                        // happened, so later links of that document still land in its group. A
                        // document whose tags are all missing gets no entry.
                        docTags.Add(tags[dt.TagID]);
                    }
                    catch (Exception e)
                    {
                        log?.Error("Error while building document-tag association (" + dt.TagID + " <-> " + currentDocumentID + ")", e);
                    }
                }

                // add last set
                if (docTags.Count > 0)
                    dict.Add(currentDocumentID, docTags);

                log?.Info("Done building dictionary.");
            }

            return dict;
        }
    }
}
