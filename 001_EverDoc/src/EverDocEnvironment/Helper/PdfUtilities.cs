using System;
using System.Drawing;
using System.IO;
using System.Text;
using AbLog.Commons.Interfaces;
using Tesseract;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace EverDocEnvironment.Helper
{
    /// <summary>
    /// Text and page count of PDF files. A file that can't be read (damaged, or locked with a
    /// password) is logged and gives null text and zero pages; out of memory is passed on so that
    /// the caller can report it.
    /// </summary>
    public static class PdfUtilities
    {
        /// <summary>
        /// The text of every page in page order. With ocrEmbeddedImages, the text that the engine
        /// recognises in the images of a page follows that page's text. The caller holds the
        /// engine for the whole call, as one engine serves one thread at a time.
        /// </summary>
        public static string GetTextFromDocument(IAbLog log, string path, bool ocrEmbeddedImages, TesseractEngine engine)
        {
            try
            {
                using (PdfDocument document = PdfDocument.Open(path))
                {
                    var text = new StringBuilder();

                    foreach (var page in document.GetPages())
                    {
                        text.AppendLine(ContentOrderTextExtractor.GetText(page));

                        if (ocrEmbeddedImages && engine != null)
                        {
                            foreach (IPdfImage image in page.GetImages())
                            {
                                text.AppendLine(GetTextFromImage(log, image, engine));
                            }
                        }
                    }

                    return text.ToString();
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                log?.Error($"Error while reading text from PDF {path}", ex);
                return null;
            }
        }

        public static int GetPageCount(IAbLog log, string path)
        {
            try
            {
                using (PdfDocument document = PdfDocument.Open(path))
                {
                    return document.NumberOfPages;
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                log?.Error($"Error while counting the pages of PDF {path}", ex);
                return 0;
            }
        }

        /// <summary>
        /// Images stored as JPEG are handed over as they are; others are decoded to PNG first. An
        /// image that neither way gives a bitmap is skipped (empty text).
        /// </summary>
        private static string GetTextFromImage(IAbLog log, IPdfImage image, TesseractEngine engine)
        {
            if (!image.TryGetPng(out byte[] bytes))
                bytes = image.RawMemory.ToArray();

            try
            {
                using (var stream = new MemoryStream(bytes))
                using (var bitmap = new Bitmap(stream))
                using (var page = engine.Process(bitmap))
                {
                    return page.GetText();
                }
            }
            catch (ArgumentException ex)
            {
                log?.Warn("Embedded PDF image could not be read as a bitmap, skipped", ex);
                return string.Empty;
            }
        }
    }
}
