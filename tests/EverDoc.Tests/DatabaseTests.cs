using System;
using System.IO;
using System.Linq;
using EverDoc.Database;
using EverDoc.Model;
using EverDoc.Model.Enums;
using EverDocCommons.Model.Enums;
using Xunit;

namespace EverDoc.Tests
{
    /// <summary>
    /// The stores of the data layer on the database built from the template and checked as at start.
    /// </summary>
    public class DatabaseTests
    {
        private static DataSource NewSource(TempHome home)
        {
            var folder = Path.Combine(home.Root, "docs");
            Directory.CreateDirectory(folder);
            var source = new DataSource(null) { Guid = Guid.NewGuid().ToString(), Folder = folder, SourceType = (int)DataSourceType.Ordner, State = DataSourceState.Ready, InitialScan = true };
            DbDataSourceOperations.Save(null, source);
            return source;
        }

        private static Document NewDocument(DataSource source, string name)
        {
            var path = Path.Combine(source.Folder, name);
            File.WriteAllText(path, "text");
            var document = Document.FromFile(path, DocumentType.Txt);
            document.DataSourceID = source.Guid;
            document.Save();
            return document;
        }

        [Fact]
        public void DataSourcesAndDocumentsAreStoredUpdatedAndRemoved()
        {
            using var home = new TempHome();
            DbHelper.PerformDbCheck(null, 5.0);

            var source = NewSource(home);
            var stored = DbDataSourceOperations.All(null).Single();
            Assert.Equal((source.Guid, source.Folder, true), (stored.Guid, stored.Folder, stored.InitialScan));

            source.InitialScan = false;
            source.Save();
            Assert.False(DbDataSourceOperations.All(null).Single().InitialScan);

            var document = NewDocument(source, "a.txt");
            Assert.True(DbDocumentOperations.Exists(document));
            Assert.True(document.Rename("b.txt"));
            Assert.True(File.Exists(Path.Combine(source.Folder, "b.txt")));
            Assert.True(DbDocumentOperations.Exists(document));

            DbDocumentOperations.Remove(new[] { document });
            Assert.False(DbDocumentOperations.Exists(document));

            NewDocument(source, "c.txt");
            DbDataSourceOperations.Remove(source);
            Assert.Empty(DbDataSourceOperations.All(null));
            Assert.False(DbDocumentOperations.Exists(new Document { Path = source.Folder, Name = "c.txt", DataSourceID = source.Guid }));
        }

        [Fact]
        public void TagsAndTheirLinksAreStoredRenamedRecolouredAndRemoved()
        {
            using var home = new TempHome();
            DbHelper.PerformDbCheck(null, 5.0);
            var source = NewSource(home);
            var document = NewDocument(source, "a.txt");

            var tag = new Tag("invoice", "#FF2E8B57");
            Assert.True(DbTagOperations.Insert(null, tag));
            Assert.True(DbTagOperations.Rename(tag, "bill"));
            Assert.True(DbTagOperations.ChangeColor(tag, "#FF000000"));
            var stored = DbTagOperations.All().Single();
            Assert.Equal(("bill", "#FF000000"), (stored.Name, stored.Color));

            DbDocumentTagsOperations.Insert(document, tag);
            DbDocumentTagsOperations.Insert(document, tag);
            Assert.Equal(new[] { tag }, DbDocumentTagsOperations.GetDocumentTagsAsDictionary(null)[document.Guid]);
            Assert.Equal(new[] { tag }, DbTagOperations.FindAllForDocument(document));
            DbDataSourceTagsOperations.Insert(source, new[] { tag });
            Assert.Equal(tag.Guid, DbDataSourceTagsOperations.GetAllTagsForDataSource(null, source).Single().TagID);

            Assert.True(DbDocumentTagsOperations.Remove(null, document, tag));
            Assert.Empty(DbDocumentTagsOperations.GetDocumentTagsAsDictionary(null));

            Assert.True(DbTagOperations.Remove(null, tag));
            Assert.Empty(DbTagOperations.All());
            Assert.Empty(DbDataSourceTagsOperations.GetAllTagsForDataSource(null, source));
        }
    }
}
