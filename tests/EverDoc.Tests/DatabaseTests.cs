/*
 * Exercises library folders and their documents through the environment service and the database
 * operations behind it. Each test builds the database with PerformDbCheck in a temporary home,
 * makes real files, and checks both the in-memory collections and the stored rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Easy.MessageHub;
using EverDoc.Database;
using EverDoc.Model;
using EverDocCommons.Model.Enums;
using Xunit;

namespace EverDoc.Tests
{
    /// <summary>
    /// The folders and documents of the library, through the environment service on the database
    /// built from the template and checked as at start.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// Writes a small text file, builds its Document, ties it to the source's Guid and saves
        /// the row. It then adds the document to the source's in-memory list, so both the database
        /// and the source see it.
        /// </summary>
        private static Document NewDocument(DataSource source, string name)
        {
            var path = Path.Combine(source.Folder, name);
            File.WriteAllText(path, "text");
            var document = Document.FromFile(path, DocumentType.Txt);
            document.DataSourceID = source.Guid;
            document.Save();
            source.AddDocument(document);
            return document;
        }

        [Fact]
        public void AFolderIsAddedWithItsKeywordsAndRemovedWithItsDocuments()
        {
            using var home = new TempHome();
            DbHelper.PerformDbCheck(null, 5.0);
            var environment = ServiceTests.NewEnvironment(new MessageHub());
            var tag = new Tag("invoice");
            environment.AddTag(tag);

            // Adding a folder is expected to store a row with InitialScan set to true and to link
            // the given keyword to it.
            environment.AddDataSource(home.Root, new List<Tag> { tag });
            var source = environment.DataSources.Single();
            var stored = DbDataSourceOperations.All(null).Single();
            Assert.Equal((source.Guid, home.Root, true), (stored.Guid, stored.Folder, stored.InitialScan));
            Assert.Equal(tag.Guid, DbDataSourceTagsOperations.GetAllTagsForDataSource(null, stored).Single().TagID);

            // Changing the flag on the in-memory source only reaches the database through Save.
            source.InitialScan = false;
            source.Save();
            Assert.False(DbDataSourceOperations.All(null).Single().InitialScan);

            var document = NewDocument(source, "a.txt");
            // Removing the folder must drop its row, its documents' rows and its keyword links,
            // while the file on disk stays, as the last assert shows.
            environment.RemoveDataSource(source);
            Assert.Empty(environment.DataSources);
            Assert.Empty(DbDataSourceOperations.All(null));
            Assert.False(DbDocumentOperations.Exists(document));
            Assert.Empty(DbDataSourceTagsOperations.GetAllTagsForDataSource(null, source));
            Assert.True(File.Exists(document.FullFilePath));

            // This source is saved directly, never through the environment and never with
            // documents. Remove must still report true for it.
            var empty = new DataSource(null) { Guid = Guid.NewGuid().ToString(), Folder = home.Root };
            empty.Save();
            Assert.True(DbDataSourceOperations.Remove(empty));
        }

        [Fact]
        public void ADocumentIsRenamedAndDeletedWithItsFileAndKeywordLinks()
        {
            using var home = new TempHome();
            DbHelper.PerformDbCheck(null, 5.0);
            var source = new DataSource(null) { Guid = Guid.NewGuid().ToString(), Folder = home.Root };
            var environment = ServiceTests.NewEnvironment(new MessageHub(), source);
            var tag = new Tag("invoice");
            environment.AddTag(tag);
            var document = NewDocument(source, "a.txt");
            Assert.Equal(new[] { document.Guid }, DbDocumentOperations.FindForSource(source).Select(d => d.Guid));
            environment.AddTagToDocument(document, tag);

            // After the rename, the file must exist under the new name and the row must still be
            // found under the same document.
            Assert.True(document.Rename("b.txt"));
            Assert.True(File.Exists(Path.Combine(home.Root, "b.txt")));
            Assert.True(DbDocumentOperations.Exists(document));

            // Unlike removing a folder, removing a document also deletes its file from disk, along
            // with its row and its keyword links.
            environment.RemoveDocument(document);
            Assert.Empty(source.Files);
            Assert.False(File.Exists(document.FullFilePath));
            Assert.False(DbDocumentOperations.Exists(document));
            Assert.Empty(DbDocumentOperations.FindForSource(source));
            Assert.Empty(DbDocumentTagsOperations.GetDocumentTagsAsDictionary(null));
        }
    }
}
