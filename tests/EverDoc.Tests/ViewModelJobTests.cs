/*
 * Drives the view models' jobs end to end: listing a data source's documents, narrowing them with
 * each filter of the shared pipe, matching text through a hOOt index, renaming and deleting a tag,
 * pulling a phone's uploads from a local mobile server into a library folder, and resolving
 * services from the DI container. Tests that touch the database or disk run inside a TempHome, so
 * their files go to a throwaway folder. MainContentViewModel.FilterPipe is static, so the tests
 * that read FilteredFiles clear it before filtering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac;
using Easy.MessageHub;
using EverDoc.Database;
using EverDoc.Model;
using EverDoc.Model.Enums;
using EverDoc.Model.FilterPipe;
using EverDoc.Model.FilterPipe.Implementations;
using EverDoc.Model.Mobile;
using EverDoc.Services;
using EverDoc.ViewModel.ViewModels;
using EverDocCommons.Model;
using EverDocCommons.Model.Enums;
using Xunit;
using Document = EverDoc.Model.Document;

namespace EverDoc.Tests
{
    /// <summary>
    /// The jobs of the view models, through the classes Mono loads. A data source's scan
    /// (DirectoryCrawler.ScanAndAddToDataSource, DataSourceService's indexing step) and a document
    /// view model's tag list name WPF's Application, which Mono can't load: the scan is taken from
    /// the point where a document joins its source, tagging at the environment service (ServiceTests).
    /// </summary>
    public class ViewModelJobTests
    {
        /// <summary>
        /// Builds an unsaved document with a fresh Guid; the enum type is stored as its int value.
        /// </summary>
        private static Document NewDocument(string folder, string name, DocumentType type, DateTime createdAt) =>
            new Document { Guid = Guid.NewGuid().ToString(), Name = name, Path = folder, Type = (int)type, CreatedAt = createdAt };

        /// <summary>
        /// Only the hub, environment, data source and tag dictionary are supplied; every other
        /// constructor dependency is null.
        /// </summary>
        private static DataSourceViewModel NewDataSourceViewModel(DataSource dataSource, EverDocEnvironmentService environment = null,
            IDictionary<string, IEnumerable<Tag>> documentTags = null) =>
            new DataSourceViewModel(null, new MessageHub(), null, environment, null, null, null, dataSource, documentTags);

        /// <summary>
        /// What DataSourceService.AddDocument does with each file the crawler finds, once indexed.
        /// </summary>
        [Fact]
        public void TheDocumentsOfAScannedFolderShowInItsDataSource()
        {
            using var home = new TempHome();
            DbHelper.PerformDbCheck(null, 5.0);
            var source = new DataSource(null) { Guid = Guid.NewGuid().ToString(), Folder = home.Root, State = DataSourceState.Ready };
            var dsvm = NewDataSourceViewModel(source);
            // Filters left in the static pipe by another test would hide documents; clearing it
            // makes FilteredFiles list everything added below.
            MainContentViewModel.FilterPipe.RemoveFilters();

            foreach (var name in new[] { "a.txt", "b.pdf" })
            {
                File.WriteAllText(Path.Combine(home.Root, name), name);
                // The type is picked from the extension here: a name ending in "txt" becomes Txt,
                // anything else Pdf.
                var document = Document.FromFile(Path.Combine(home.Root, name), name.EndsWith("txt") ? DocumentType.Txt : DocumentType.Pdf);
                document.DataSourceID = source.Guid;
                // Saving before AddDocument is what lets the reloaded source below find both rows;
                // AddDocument alone only feeds the in-memory list the view model shows.
                document.Save();
                source.AddDocument(document);
            }

            // FilteredFiles keeps insertion order, while the reload below is compared sorted
            // because no database order is asserted.
            Assert.Equal(new[] { "a.txt", "b.pdf" }, dsvm.FilteredFiles.Select(d => d.Name));
            // A second source with the same Guid but no documents fills itself from the database,
            // proving both saves were stored.
            var reloaded = new DataSource(null) { Guid = source.Guid, Folder = home.Root };
            reloaded.GetFilesFromDatabase(DbDocumentTagsOperations.GetDocumentTagsAsDictionary(null));
            Assert.Equal(new[] { "a.txt", "b.pdf" }, NewDataSourceViewModel(reloaded).Files.Select(d => d.Name).OrderBy(n => n));
        }

        [Fact]
        public void EachFilterNarrowsTheDocumentsAndRemovingItRestoresThem()
        {
            var tax = new Tag("Tax");
            var invoice = NewDocument("/lib", "Invoice March.pdf", DocumentType.Pdf, new DateTime(2023, 3, 14));
            var photo = NewDocument("/lib", "Holiday.jpg", DocumentType.Jpg, new DateTime(2024, 7, 2));
            var notes = NewDocument("/lib", "notes.txt", DocumentType.Txt, new DateTime(2024, 3, 30));
            var source = new DataSource { Guid = Guid.NewGuid().ToString(), Folder = "/lib" };
            foreach (var document in new[] { invoice, photo, notes })
                source.AddDocument(document);
            var dsvm = NewDataSourceViewModel(source, null, new Dictionary<string, IEnumerable<Tag>> { [invoice.Guid] = new[] { tax } });
            var pipe = MainContentViewModel.FilterPipe;
            pipe.RemoveFilters();

            // Worked cases on three documents: the type filter given Pdf and Txt leaves only the
            // jpg, so listed types are dropped; the date range 2024-01-01 to 2024-03-30 keeps
            // notes, created on the end date, so that end counts; month 3 keeps March of both 2023
            // and 2024; NoTagFilter keeps the two documents missing from the tag dictionary;
            // "march invoice" matches the invoice name with the words in another order.
            var cases = new (IFilter<DocumentViewModel> Filter, Document[] Expected)[]
            {
                (new TextFilter(null, "march invoice"), new[] { invoice }),
                (new TagFilter { FilterParameters = new TagViewModel(null, new MessageHub(), tax) }, new[] { invoice }),
                (new NoTagFilter(), new[] { photo, notes }),
                (new DocumentTypeFilter { FilterParameters = new[] { DocumentType.Pdf, DocumentType.Txt } }, new[] { photo }),
                (new DateFilter { FilterParameters = new List<DateTime?> { new DateTime(2024, 1, 1), new DateTime(2024, 3, 30) } }, new[] { notes }),
                (new MonthFilter { FilterParameters = 3 }, new[] { invoice, notes }),
                (new YearFilter { FilterParameters = 2024 }, new[] { photo, notes }),
            };
            // Each filter is added alone and removed again, so one case's filter never narrows the
            // next.
            foreach (var (filter, expected) in cases)
            {
                pipe.AddFilter(filter);
                // Called after every pipe change because FilteredFiles is read straight
                // afterwards.
                dsvm.SetFilteredFiles();
                Assert.Equal(expected, dsvm.FilteredFiles.Select(d => d.Document));

                pipe.RemoveFilter(filter);
                dsvm.SetFilteredFiles();
                // All three documents return once the filter is gone.
                Assert.Equal(3, dsvm.FilteredFiles.Count);
            }
        }

        [Fact]
        public void TheTextFilterFindsDocumentsByTheirIndexedText()
        {
            using var home = new TempHome();
            var index = new hOOt.Hoot(Path.Combine(home.Root, "index"), "documents", true);
            var source = new DataSource { Guid = Guid.NewGuid().ToString(), Folder = home.Root };
            foreach (var (name, text) in new[] { ("a.txt", "the quarterly balance sheet"), ("b.txt", "a shopping list") })
            {
                File.WriteAllText(Path.Combine(home.Root, name), text);
                // The indexed text, not the file name, holds the word searched for below.
                index.Index(new hOOt.Document(new ZetaLongPaths.ZlpFileInfo(Path.Combine(home.Root, name)), text), false);
                source.AddDocument(NewDocument(home.Root, name, DocumentType.Txt, DateTime.Today));
            }
            var environment = new EverDocEnvironmentService(null, new MessageHub(), null);
            // The index is injected into the environment through reflection, so TextFilter
            // consults this index.
            typeof(EverDocEnvironmentService).GetProperty(nameof(environment.LibraryIndex)).SetValue(environment, index);
            var dsvm = NewDataSourceViewModel(source, environment, new Dictionary<string, IEnumerable<Tag>>());

            // "balance" appears only in a.txt's indexed text and in neither name, so the match has
            // to come from the index.
            Assert.Equal(new[] { "a.txt" }, new TextFilter(environment, "balance").Filter(dsvm.Files).Select(d => d.Name));
        }

        /// <summary>
        /// The keyword settings control renames with { tag view model, new name }.
        /// </summary>
        [Fact]
        public void AKeywordIsRenamedAndDeletedThroughItsViewModel()
        {
            using var home = new TempHome();
            DbHelper.PerformDbCheck(null, 5.0);
            var hub = new MessageHub();
            var environment = ServiceTests.NewEnvironment(hub);
            var tag = new Tag("Tax");
            environment.AddTag(tag);
            var tagViewModel = new TagViewModel(null, hub, tag);

            // The command takes an object array of the tag view model and the new name; the rename
            // must reach the database.
            tagViewModel.RenameTagCommand.Execute(new object[] { tagViewModel, "Taxes" });
            Assert.Equal("Taxes", DbTagOperations.All().Single().Name);

            // Deleting removes the tag both from the database and from the environment's in-memory
            // list.
            tagViewModel.DeleteTagCommand.Execute(null);
            Assert.Empty(DbTagOperations.All());
            Assert.Empty(environment.Tags);
        }

        [Fact]
        public void ThePhonesDocumentsAreDownloadedIntoTheLibraryAndRemovedFromTheService()
        {
            using var home = new TempHome();
            // The port falls between 6000 and 8999, because Next's upper bound is exclusive; a
            // random port makes a clash with a port still in use less likely.
            using var server = new MobileServer.MobileServer(5000 + new Random().Next(1000, 4000), Path.Combine(home.Root, "server"));
            // Points the mobile service at the local server and names the phone whose uploads are
            // fetched.
            var settings = new AppSettings(Path.Combine(home.Root, "settings.json")) { MobileServiceAddress = server.BaseAddress, Mobile_UUID = "phone1" };
            server.AddDocument("phone1", "Receipt.pdf", new byte[] { 1, 2, 3 });
            server.AddDocument("phone1", "Letter.jpg", new byte[] { 4, 5 });
            var mobileService = new MobileService(null, settings);
            mobileService.Start();
            // Downloads land in this library's Folder, the redirected local data folder.
            var library = new DataSource { Guid = Guid.NewGuid().ToString(), Folder = home.Local, SourceType = (int)DataSourceType.EverDocLibrary };

            var result = mobileService.DownloadAvailableMobileDocuments(NewDataSourceViewModel(library));

            Assert.Equal(MobileService.MobileDownloadResult.Success, result);
            Assert.Equal(new[] { "Letter.jpg", "Receipt.pdf" }, Directory.GetFiles(home.Local).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(home.Local, "Receipt.pdf")));
            // After a successful download the server holds none of the phone's documents.
            Assert.Empty(server.DocumentNames("phone1"));

            // An id unknown to the server gives false and writes no file, so the count stays at
            // two.
            Assert.False(mobileService.DownloadMobileDocument("phone1", new MobileDocumentDTO { DocumentId = "gone", Name = "Gone.pdf" }, home.Local));
            Assert.Equal(2, Directory.GetFiles(home.Local).Length);
            server.AddDocument("phone1", "Later.pdf", new byte[] { 6 });
            // With the folder missing, the download reports DirectoryNotFound and leaves Later.pdf
            // on the server.
            library.Folder = Path.Combine(home.Root, "missing");
            Assert.Equal(MobileService.MobileDownloadResult.DirectoryNotFound, mobileService.DownloadAvailableMobileDocuments(NewDataSourceViewModel(library)));
            Assert.Single(server.DocumentNames("phone1"));
        }

        [Fact]
        public void TheContainerForUnitTestsResolvesTheServices()
        {
            using var home = new TempHome();
            // The second argument builds the container for unit tests, as the test name says.
            using var container = Bootstrapper.BuildDiContainer(new AbLog.Log(null, "1.0", AbLog.Commons.Enumerations.AbLogLevel.Info, Path.Combine(home.Root, "log.txt")), true);

            // Two resolves give one instance, so the environment service is registered as a single
            // shared instance.
            Assert.Same(container.Resolve<EverDocEnvironmentService>(), container.Resolve<EverDocEnvironmentService>());
            Assert.NotNull(container.Resolve<DataSourceService>());
            Assert.NotNull(container.Resolve<TextExtractionService>());
            Assert.NotNull(container.Resolve<SortInformationService>());
            Assert.NotNull(container.Resolve<MobileService>());
            Assert.NotNull(container.Resolve<ScannerService>());
            // The factory delegate passes its argument through as the filter's parameter.
            Assert.Equal("word", container.Resolve<TextFilter.Factory>()("word").FilterParameters);
            Assert.NotNull(container.Resolve<DataSourceViewModel.Factory>()(null, new DataSource(), null));
        }
    }
}
