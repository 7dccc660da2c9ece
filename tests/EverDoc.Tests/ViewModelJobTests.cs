using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AbLog.Commons.Interfaces;
using Autofac;
using Easy.MessageHub;
using EverDoc.Model;
using EverDoc.Model.Enums;
using EverDoc.Model.FilterPipe;
using EverDoc.Model.FilterPipe.Implementations;
using EverDoc.Model.Messages;
using EverDoc.Services;
using EverDoc.ViewModel.ViewModels;
using EverDocCommons.Model;
using EverDocCommons.Model.Enums;
using Xunit;

namespace EverDoc.Tests
{
    /// <summary>
    /// The jobs of the view models, run through the classes Mono loads: the filters on a data
    /// source's documents, keyword rename, the phone download from the stand-in service and the
    /// container.
    /// </summary>
    public class ViewModelJobTests
    {
        private static Document NewDocument(string folder, string name, DocumentType type, DateTime createdAt, params Tag[] tags)
        {
            var document = new Document { Guid = Guid.NewGuid().ToString(), Name = name, Path = folder, Type = (int)type, CreatedAt = createdAt };
            foreach (var tag in tags)
            {
                document.Tags.Add(tag);
            }
            return document;
        }

        private static DataSourceViewModel NewDataSourceViewModel(EverDocEnvironmentService environment, params Document[] documents)
        {
            var dataSource = new DataSource { Guid = Guid.NewGuid().ToString(), Folder = "/lib", SourceType = (int)DataSourceType.Ordner, State = DataSourceState.Ready };
            foreach (var document in documents)
            {
                dataSource.AddDocument(document);
            }
            return new DataSourceViewModel(null, new MessageHub(), null, environment, null, null, null, dataSource, null);
        }

        [Fact]
        public void EachFilterNarrowsTheDocumentsAndRemovingItRestoresThem()
        {
            var tax = new Tag("Tax");
            var invoice = NewDocument("/lib", "Invoice March.pdf", DocumentType.Pdf, new DateTime(2023, 3, 14), tax);
            var photo = NewDocument("/lib", "Holiday.jpg", DocumentType.Jpg, new DateTime(2024, 7, 2));
            var notes = NewDocument("/lib", "notes.txt", DocumentType.Txt, new DateTime(2024, 3, 30));
            var dsvm = NewDataSourceViewModel(null, invoice, photo, notes);
            var pipe = MainContentViewModel.FilterPipe;
            pipe.RemoveFilters();

            var cases = new (IFilter<DocumentViewModel> Filter, string[] Expected)[]
            {
                (new TextFilter(null, "march invoice"), new[] { invoice.Name }),
                (new TagFilter { FilterParameters = new TagViewModel(null, new MessageHub(), tax) }, new[] { invoice.Name }),
                (new NoTagFilter(), new[] { photo.Name, notes.Name }),
                (new DocumentTypeFilter { FilterParameters = new[] { DocumentType.Pdf, DocumentType.Txt } }, new[] { photo.Name }),
                (new DateFilter { FilterParameters = new List<DateTime?> { new DateTime(2024, 1, 1), null } }, new[] { photo.Name, notes.Name }),
                (new MonthFilter { FilterParameters = 3 }, new[] { invoice.Name, notes.Name }),
                (new YearFilter { FilterParameters = 2024 }, new[] { photo.Name, notes.Name }),
            };

            foreach (var (filter, expected) in cases)
            {
                pipe.AddFilter(filter);
                dsvm.SetFilteredFiles();
                Assert.Equal(expected, dsvm.FilteredFiles.Select(d => d.Name));

                pipe.RemoveFilter(filter);
                dsvm.SetFilteredFiles();
                Assert.Equal(3, dsvm.FilteredFiles.Count);
            }
        }

        [Fact]
        public void TextFilterFindsDocumentsByTheirIndexedText()
        {
            using var home = new TempHome();
            var folder = Path.Combine(home.Root, "docs");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "a.txt"), "the quarterly balance sheet");
            File.WriteAllText(Path.Combine(folder, "b.txt"), "a shopping list");
            var index = new hOOt.Hoot(Path.Combine(home.Root, "index"), "documents", true);
            foreach (var file in Directory.GetFiles(folder))
            {
                index.Index(new hOOt.Document(new ZetaLongPaths.ZlpFileInfo(file), File.ReadAllText(file)), false);
            }
            var environment = new EverDocEnvironmentService(null, new MessageHub(), null);
            typeof(EverDocEnvironmentService).GetProperty(nameof(EverDocEnvironmentService.LibraryIndex)).SetValue(environment, index);
            var dsvm = NewDataSourceViewModel(environment,
                NewDocument(folder, "a.txt", DocumentType.Txt, DateTime.Today),
                NewDocument(folder, "b.txt", DocumentType.Txt, DateTime.Today));

            var found = new TextFilter(environment, "balance").Filter(dsvm.Files);

            Assert.Equal(new[] { "a.txt" }, found.Select(d => d.Name));
        }

        [Fact]
        public void RenamingAKeywordFromTheSettingsControlPublishesTheNewName()
        {
            var hub = new MessageHub();
            RenameTag published = null;
            hub.Subscribe<RenameTag>(msg => published = msg);
            var tagViewModel = new TagViewModel(null, hub, new Tag("Tax"));

            // AbTagSettingsControl passes { tag view model, new name }.
            tagViewModel.RenameTagCommand.Execute(new object[] { tagViewModel, "Taxes" });

            Assert.Equal("Taxes", published?.NewName);
            Assert.Same(tagViewModel, published.TagViewModel);
        }

        [Fact]
        public void ThePhonesDocumentsAreDownloadedIntoTheTargetFolderAndRemovedFromTheService()
        {
            using var home = new TempHome();
            using var server = new MobileServer.MobileServer(5000 + new Random().Next(1000, 4000), Path.Combine(home.Root, "server"));
            var target = Path.Combine(home.Root, "library");
            Directory.CreateDirectory(target);
            var settings = new AppSettings(Path.Combine(home.Root, "settings.json")) { MobileServiceAddress = server.BaseAddress, Mobile_UUID = "phone1" };
            server.AddDocument("phone1", "Receipt.pdf", new byte[] { 1, 2, 3 });
            server.AddDocument("phone1", "Letter.jpg", new byte[] { 4, 5 });
            var mobileService = new MobileService(null, settings);
            mobileService.Start();
            var dataSource = new DataSource { Guid = Guid.NewGuid().ToString(), Folder = target, SourceType = (int)DataSourceType.EverDocLibrary, State = DataSourceState.Ready };
            var library = new DataSourceViewModel(null, new MessageHub(), null, null, null, null, null, dataSource, null);

            var result = mobileService.DownloadAvailableMobileDocuments(library);

            Assert.Equal(MobileService.MobileDownloadResult.Success, result);
            Assert.Equal(new[] { "Letter.jpg", "Receipt.pdf" }, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(target, "Receipt.pdf")));
            Assert.Empty(server.DocumentNames("phone1"));
        }

        [Fact]
        public void TheContainerForUnitTestsResolvesTheServices()
        {
            using var home = new TempHome();
            var log = new AbLog.Log(null, "1.0", AbLog.Commons.Enumerations.AbLogLevel.Info, Path.Combine(home.Root, "log.txt"));

            using var container = Bootstrapper.BuildDiContainer(log, true);

            Assert.NotNull(container.Resolve<IMessageHub>());
            Assert.NotNull(container.Resolve<AppSettings>());
            Assert.Same(container.Resolve<EverDocEnvironmentService>(), container.Resolve<EverDocEnvironmentService>());
            Assert.NotNull(container.Resolve<DataSourceService>());
            Assert.NotNull(container.Resolve<TextExtractionService>());
            Assert.NotNull(container.Resolve<SortInformationService>());
            Assert.NotNull(container.Resolve<MobileService>());
            Assert.NotNull(container.Resolve<ScannerService>());
            Assert.NotNull(container.Resolve<TextFilter.Factory>()("word"));
        }
    }
}
