/*
 * Tests the data-layer services one at a time on files each test creates: text extraction feeding
 * the full-text index, the map between index numbers and paths, XML serialization, stored sorting,
 * keywords, start-up cleanup, import filtering and PDF conversion of protected files.
 * NewEnvironment builds an environment service by filling its properties through reflection and
 * subscribing it to the message hub. The database tests here reuse it as well. Tests that touch
 * the database first build it with PerformDbCheck inside a temporary home.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using AbCommons.Helper;
using Easy.MessageHub;
using EverDoc.Database;
using EverDoc.Model.Enums;
using EverDoc.Model.Messages;
using EverDoc.ViewModel.ViewModels;
using EverDocCommons.Model;
using EverDocEnvironment.Models;
using System.IO;
using System.Linq;
using AbCommons.Models;
using AbLog;
using AbLog.Commons.Enumerations;
using EverDoc.Helpers;
using EverDoc.Model;
using EverDocEnvironment.Helper;
using EverDoc.Services;
using EverDocCommons.Model.Enums;
using hOOt;
using Xunit;
using ZetaLongPaths;
using Document = EverDoc.Model.Document;

namespace EverDoc.Tests
{
    /// <summary>
    /// The services of the data layer, each built as the container builds it, on files a test makes.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// One application identity is shared by every test and by NewEnvironment, so the helpers
        /// resolve the same application folders for all of them.
        /// </summary>
        private static readonly AppInformation AppInformation = new AppInformation("Obrotia", "EverDoc", 5.0, true);

        /// <summary>
        /// Logs at Debug level into "log.txt" in the test's temporary root.
        /// </summary>
        private static Log NewLog(TempHome home) => new Log(AppInformation, "5.0", AbLogLevel.Debug, Path.Combine(home.Root, "log.txt"));

        /// <summary>
        /// TextExtractionService's document overload names WPF's BitmapImage (its image fallback),
        /// which Mono can't load; its PDF overload, and the helper it hands spreadsheets to, are
        /// taken here.
        /// </summary>
        [Fact]
        public void TextOfEachKindIsExtractedIndexedAndFoundByAWord()
        {
            using var home = new TempHome();
            var log = NewLog(home);
            var service = new TextExtractionService(log);
            service.Start();
            // A new index in this folder is kept in "Index/documents.json" and starts numbering at
            // 0.
            var index = new Hoot(Path.Combine(home.Root, "Index"), "documents", true);

            var pdf = TestFiles.Pdf(Path.Combine(home.Root, "b.pdf"), "bravo invoice");
            var xlsx = TestFiles.Xlsx(Path.Combine(home.Root, "c.xlsx"), "charlie sheet");
            // Each extracted text is checked for its word before indexing, so a failed extraction
            // shows up here and not as a failed search.
            var texts = new[]
            {
                (pdf, service.GetTextFromDocument(DocumentType.Pdf, pdf, true)),
                (xlsx, ExcelUtilities.GetText(log, xlsx, null)),
            };
            Assert.Contains("bravo", texts[0].Item2);
            Assert.Contains("charlie", texts[1].Item2);
            // deleteOld is false, and each file is new to the index, so the two files get separate
            // numbers.
            foreach (var (path, text) in texts)
                index.Index(new hOOt.Document(new ZlpFileInfo(path), text), false);

            Assert.Equal(pdf, index.FindDocuments("bravo").Single().FileName);
            // "Charlie" still finds the spreadsheet because the index lowers the case of words
            // both in the text and in the query.
            Assert.Equal(xlsx, index.FindDocuments("Charlie").Single().FileName);
        }

        /// <summary>
        /// The environment service is started by the container (Start names App's splash screen);
        /// here its collections, index and map are set and its messages subscribed as Start does.
        /// </summary>
        internal static EverDocEnvironmentService NewEnvironment(IMessageHub hub, params DataSource[] dataSources)
        {
            // The service gets no log and only the hub and the identity. Every collection the
            // tests use is set below.
            var environment = new EverDocEnvironmentService(null, hub, AppInformation);
            Set(environment, nameof(environment.DataSources), new ObservableCollection<DataSource>(dataSources));
            Set(environment, nameof(environment.Tags), new ObservableCollection<Tag>(DbTagOperations.All()));
            // The text processors cover the union of the file types that the two office
            // environments support.
            Set(environment, nameof(environment.TextProcessors), new TextProcessors(new MicrosoftOfficeEnvironment(null).SupportedFileTypes
                .Union(new OpenLibreOfficeEnvironment(null, ApplicationPathHelper.GetApplicationPath()).SupportedFileTypes)));
            var index = new Hoot(Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(AppInformation), "Index"), "documents", true);
            Set(environment, nameof(environment.LibraryIndex), index);
            // The map is reset to an empty document list before loading, because Load gives null
            // when no map has been saved (see the map test). Without this reset, LibraryMap would
            // be null.
            HootMap.Reset(null, AppInformation, index, new Document[0]);
            Set(environment, nameof(environment.LibraryMap), HootMap.Load(null, AppInformation, environment));
            // Calls the private SubscribeToMessages by name. If that method were renamed,
            // GetMethod would return null and Invoke would throw, so published messages such as
            // ChangeTagColor would reach nothing.
            typeof(EverDocEnvironmentService).GetMethod("SubscribeToMessages", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(environment, null);
            return environment;
        }

        /// <summary>
        /// Sets a public property by name through reflection. A wrong name gives a null
        /// PropertyInfo, and SetValue then throws.
        /// </summary>
        private static void Set(object target, string property, object value) => target.GetType().GetProperty(property).SetValue(target, value);

        [Fact]
        public void HootMapIsSavedRenamedRemovedAndRestoredFromItsBackup()
        {
            using var home = new TempHome();
            var environment = new EverDocEnvironmentService(null, new MessageHub(), AppInformation);
            var folder = Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(AppInformation), "Index");
            var index = new Hoot(folder, "documents", true);
            var a = Path.Combine(home.Root, "a.pdf");
            var b = Path.Combine(home.Root, "b.pdf");
            // The index lists the file under path a, and the number it returns is what the map is
            // expected to pair with a.
            int number = index.Index(new hOOt.Document(new ZlpFileInfo(a), "alpha"), false);

            Assert.Null(HootMap.Load(null, AppInformation, environment));
            HootMap.Reset(null, AppInformation, index, new[] { new Document { Path = home.Root, Name = "a.pdf" } });
            var map = HootMap.Load(null, AppInformation, environment);
            // Looking up the upper-case path must still find the number, so the map is expected to
            // compare paths without case.
            Assert.Equal(number, map.GetNumber(a.ToUpperInvariant()));

            Assert.True(map.RenameDocument(a, b));
            // The true argument matters: after "hm.json" is overwritten with text that is not JSON
            // on the next line, Load is expected to recover the renamed entry from what this save
            // left behind.
            map.Save(true);
            File.WriteAllText(Path.Combine(folder, "hm.json"), "not json");
            var restored = HootMap.Load(null, AppInformation, environment);
            Assert.Equal(b, restored.GetPath(number));

            Assert.True(restored.RemoveDocument(index, b));
            Assert.Equal(-1, restored.GetNumber(b));
            // The index still names the file only by path a, so -1 here holds only if the map's
            // removal reached the index through the number and not through path b.
            Assert.Equal(-1, index.GetDocumentNumber(a));
            Assert.True(restored.AddDocument(number + 1, a));
            // A fresh Load sees the added entry, so AddDocument is expected to store the map
            // without a separate Save.
            Assert.Equal(number + 1, HootMap.Load(null, AppInformation, environment).GetNumber(a));
        }

        /// <summary>
        /// Under Mono the default encoding follows the locale; under a non-UTF-8 one (LANG=C) this
        /// shows text lost by the XML round trip of the backup configuration.
        /// </summary>
        [Fact]
        public void SerializedXmlKeepsNonAsciiText()
        {
            var text = new List<string> { "J\u00fcrgen \u20ac \u65e5\u672c" };
            var xml = SerializationHelper.Serialize(text);
            // The serialized text must contain the characters themselves, so text that came out
            // replaced or escaped fails this assert.
            Assert.Contains(text[0], xml);
            Assert.Equal(text, SerializationHelper.Deserialize(typeof(List<string>), xml));
        }

        [Fact]
        public void SortingIsKeptPerDataSourceAndDroppedWithTheSource()
        {
            using var home = new TempHome();
            // Only "kept" is a data source of the environment; the sorting for "gone" has no
            // source.
            var environment = NewEnvironment(new MessageHub(), new DataSource { Guid = "kept" });
            var service = new SortInformationService(null, AppInformation, environment);
            service.Start();
            service.UpdateSorting(new SortInformation { DataSourceGuid = "gone", SortMemberPath = "Name" });
            service.UpdateSorting(new SortInformation { DataSourceGuid = "kept", SortMemberPath = "Name" });
            // A second update for the same source replaces the first, so only CreatedAt with
            // Descending order should remain.
            service.UpdateSorting(new SortInformation { DataSourceGuid = "kept", SortMemberPath = "CreatedAt", Direction = ListSortDirection.Descending });
            var file = Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(AppInformation), "sorting.json");
            // Waits up to 100 rounds of 50 ms, five seconds in all, for the file to hold the last
            // update. The asserts then run whether or not it arrived.
            for (int i = 0; i < 100 && !(File.Exists(file) && File.ReadAllText(file).Contains("CreatedAt")); i++)
                Thread.Sleep(50);

            // A second service reads back what the first one wrote.
            var reloaded = new SortInformationService(null, AppInformation, environment);
            reloaded.Start();
            var sorting = reloaded.GetSortingForDataSource("kept");
            Assert.Equal(("CreatedAt", ListSortDirection.Descending), (sorting.SortMemberPath, sorting.Direction));
            // The "gone" entry must not survive the reload, because its source is not in the
            // environment.
            Assert.Null(reloaded.GetSortingForDataSource("gone"));
        }

        [Fact]
        public void TagsAreAddedRecolouredLinkedUnlinkedAndDeleted()
        {
            using var home = new TempHome();
            DbHelper.PerformDbCheck(null, 5.0);
            var hub = new MessageHub();
            var environment = NewEnvironment(hub);
            var tag = new Tag("invoice", "#FF2E8B57");
            environment.AddTag(tag);
            // A second keyword with the same name must be ignored: the collection keeps the first
            // instance, and the database keeps one row.
            environment.AddTag(new Tag("invoice"));
            Assert.Equal(new[] { tag }, environment.Tags);
            Assert.Equal(new[] { "invoice" }, DbTagOperations.All().Select(t => t.Name));

            // Adding the folder with the keyword links the keyword to the folder, and that link
            // must vanish when the keyword is deleted at the end.
            environment.AddDataSource(home.Root, new List<Tag> { tag });
            var source = environment.DataSources.Single();
            File.WriteAllText(Path.Combine(home.Root, "a.txt"), "alpha");
            var document = Document.FromFile(Path.Combine(home.Root, "a.txt"), DocumentType.Txt);
            document.DataSourceID = source.Guid;
            document.Save();
            source.AddDocument(document);

            var tagViewModel = new TagViewModel(null, hub, tag);
            // The colour changes only through the published message, which relies on the
            // subscription made in NewEnvironment. The new colour must reach both the keyword
            // object and its database row.
            hub.Publish(new ChangeTagColor(tagViewModel, "#FF000000"));
            Assert.Equal(("#FF000000", "#FF000000"), (tag.Color, DbTagOperations.All().Single().Color));

            Assert.True(environment.AddTagToDocument(document, tag));
            // Linking the same keyword to the same document a second time must report false.
            Assert.False(environment.AddTagToDocument(document, tag));
            Assert.Equal(new[] { tag }, DbDocumentTagsOperations.GetDocumentTagsAsDictionary(null)[document.Guid]);
            Assert.True(environment.RemoveTagFromDocument(document, tag));
            // Unlinking clears the document's in-memory keywords as well as the stored links.
            Assert.Empty(document.Tags);
            Assert.Empty(DbDocumentTagsOperations.GetDocumentTagsAsDictionary(null));

            // The document is linked again so that the deletion below has a link to remove.
            environment.AddTagsToDocuments(new[] { document }, new[] { tag });
            // The message carries a copy of the keyword read from the database, not the
            // environment's own instance. The deletion must still reach the collection, the
            // document and every stored link.
            hub.Publish(new DeleteTag(DbTagOperations.All().Single()));
            Assert.Empty(environment.Tags);
            Assert.Empty(document.Tags);
            Assert.Empty(DbTagOperations.All());
            Assert.Empty(DbDocumentTagsOperations.GetDocumentTagsAsDictionary(null));
            Assert.Empty(DbDataSourceTagsOperations.GetAllTagsForDataSource(null, source));
        }

        /// <summary>
        /// Start-up housekeeping (EverDocEnvironmentService.Initialize, which names App's splash
        /// screen): keyword links of documents that are gone and the virtual printer's job files go.
        /// </summary>
        [Fact]
        public void StartUpHousekeepingDropsOrphanedKeywordLinksAndPrinterJobFiles()
        {
            using var home = new TempHome();
            DbHelper.PerformDbCheck(null, 5.0);
            var tag = new Tag("invoice");
            DbTagOperations.Insert(null, tag);
            // The document row names a source that was never stored. Its link must survive the
            // cleanup anyway, so the cleanup goes by whether the document exists.
            var document = new Document { Guid = Guid.NewGuid().ToString(), Name = "a.txt", Path = home.Root, DataSourceID = "source" };
            document.Save();
            DbDocumentTagsOperations.Insert(document, tag);
            // This link points to a document that was never saved, and it is the one the cleanup
            // is expected to drop.
            DbDocumentTagsOperations.Insert(new Document { Guid = "gone" }, tag);
            // The two job files differ only in the printer they name, and only the one naming
            // "Everdoc" is expected to be deleted.
            File.WriteAllText(Path.Combine(home.Root, "job.ini"), "[Distribution]\r\nPrinterName=Everdoc\r\n");
            File.WriteAllText(Path.Combine(home.Root, "other.ini"), "[Distribution]\r\nPrinterName=Other\r\n");

            DbDocumentTagsOperations.Cleanup(null);
            PrinterHelper.CleanupIniFiles(null, home.Root);

            Assert.Equal(new[] { document.Guid }, DbDocumentTagsOperations.GetDocumentTagsAsDictionary(null).Keys);
            Assert.Equal(new[] { "other.ini" }, Directory.GetFiles(home.Root, "*.ini").Select(Path.GetFileName));
        }

        [Fact]
        public void HiddenUnsupportedAndTypelessFilesAreNotImported()
        {
            using var home = new TempHome();
            DbHelper.PerformDbCheck(null, 5.0);
            var source = new DataSource(null) { Guid = Guid.NewGuid().ToString(), Folder = home.Root };
            // The import service gets default settings and an environment that holds only this one
            // source.
            var service = new DataSourceService(null, new AppSettings(), NewEnvironment(new MessageHub(), source), new TextExtractionService(null));
            // The local function is named File and hides System.IO.File inside this test, which is
            // why the next line needs the full name.
            string File(string name)
            {
                var path = Path.Combine(home.Root, name);
                System.IO.File.WriteAllText(path, "text");
                return path;
            }

            // Three names are expected to be ignored before their type is looked at: a leading
            // dot, a "~$" prefix and the name "log.txt".
            Assert.Equal(DocumentAddStatus.Ignored, service.AddDocument(File(".hidden.txt"), source, null, false, false));
            Assert.Equal(DocumentAddStatus.Ignored, service.AddDocument(File("~$letter.docx"), source, null, false, false));
            Assert.Equal(DocumentAddStatus.Ignored, service.AddDocument(File("log.txt"), source, null, false, false));
            // An extension that is not supported and a name with no extension give two different
            // statuses.
            Assert.Equal(DocumentAddStatus.FileTypeNotSupported, service.AddDocument(File("a.xyz"), source, null, false, false));
            Assert.Equal(DocumentAddStatus.NoFileTypeFound, service.AddDocument(File("README"), source, null, false, false));
            Assert.Empty(source.Files);
        }

        [Fact]
        public void APasswordProtectedPdfIsFlaggedAndOpensWithItsPassword()
        {
            using var home = new TempHome();
            var path = Path.Combine(home.Root, "locked.pdf");
            // Builds a one-page PDF that needs the user password "secret" to open.
            using (var pdf = new PdfSharp.Pdf.PdfDocument())
            {
                pdf.AddPage();
                pdf.SecuritySettings.UserPassword = "secret";
                pdf.Save(path);
            }

            using (var converted = new ConvertedPdf(null, null, DocumentType.Pdf, path, null))
                Assert.Equal(ConversionStatus.PasswordProtected, converted.Status);
            // With the right password the status is Ready, and FullPath equals the input, so the
            // PDF is used where it is and not copied.
            using (var converted = new ConvertedPdf(null, null, DocumentType.Pdf, path, "secret"))
                Assert.Equal((ConversionStatus.Ready, path), (converted.Status, converted.FullPath));
        }

        /// <summary>
        /// Mono has no Microsoft Office, so no program here opens a protected office document.
        /// </summary>
        [Fact]
        public void AProtectedDocxNoProgramOpensAsksForAPasswordOnce()
        {
            using var home = new TempHome();
            var path = Path.Combine(home.Root, "locked.docx");
            // These eight bytes are the whole file and are expected to be taken as a protected
            // document.
            File.WriteAllBytes(path, new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 });
            var environment = new EverDocEnvironmentService(null, new MessageHub(), AppInformation);
            // Only the office environment is set on the service, which is all this conversion is
            // given.
            Set(environment, nameof(environment.MicrosoftOfficeEnvironment), new MicrosoftOfficeEnvironment(null));

            using (var converted = new ConvertedPdf(null, environment, DocumentType.Docx, path, null))
                Assert.Equal(ConversionStatus.PasswordProtected, converted.Status);
            // With a password but nothing able to open the file, the status is expected to be
            // Error, and the password prompt is not repeated.
            using (var converted = new ConvertedPdf(null, environment, DocumentType.Docx, path, "secret"))
                Assert.Equal(ConversionStatus.Error, converted.Status);
        }
    }
}
