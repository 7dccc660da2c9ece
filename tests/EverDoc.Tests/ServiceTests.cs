using System;
using System.IO;
using System.Linq;
using AbCommons.Models;
using AbLog;
using AbLog.Commons.Enumerations;
using System.Drawing;
using EverDoc.Helpers;
using EverDoc.Model;
using EverDocEnvironment.Helper;
using Tesseract;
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
        private static readonly AppInformation AppInformation = new AppInformation("Obrotia", "EverDoc", 5.0, true);

        private static Log NewLog(TempHome home) => new Log(AppInformation, "5.0", AbLogLevel.Debug, Path.Combine(home.Root, "log.txt"));

        /// <summary>
        /// TextExtractionService's document overload names WPF's BitmapImage (its image fallback),
        /// which Mono can't load; its PDF overload, and the helpers it hands spreadsheets and images
        /// to, are taken here.
        /// </summary>
        [Fact]
        public void TextOfEachKindIsExtractedIndexedAndFoundByAWord()
        {
            using var home = new TempHome();
            var log = NewLog(home);
            var service = new TextExtractionService(log);
            service.Start();
            var index = new Hoot(Path.Combine(home.Root, "Index"), "documents", true);

            var pdf = TestFiles.Pdf(Path.Combine(home.Root, "b.pdf"), "bravo invoice");
            var xlsx = TestFiles.Xlsx(Path.Combine(home.Root, "c.xlsx"), "charlie sheet");
            var texts = new[]
            {
                (pdf, service.GetTextFromDocument(DocumentType.Pdf, pdf, true)),
                (xlsx, ExcelUtilities.GetText(log, xlsx, null)),
            };
            Assert.Contains("bravo", texts[0].Item2);
            Assert.Contains("charlie", texts[1].Item2);
            foreach (var (path, text) in texts)
                index.Index(new hOOt.Document(new ZlpFileInfo(path), text), false);

            using (var image = new Bitmap(TestFiles.Png(Path.Combine(home.Root, "d.png"))))
                Assert.Equal("", ImageHelper.GetTextFromImage(log, new TesseractEngine(home.Root, "eng+deu"), image));

            Assert.Equal(pdf, index.FindDocuments("bravo").Single().FileName);
            Assert.Equal(xlsx, index.FindDocuments("Charlie").Single().FileName);
        }
    }
}
