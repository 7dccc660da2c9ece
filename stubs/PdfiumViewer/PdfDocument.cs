// Stand-in for PdfiumViewer.PdfDocument (PdfiumViewer, a PDFium-based renderer that is not served):
// it reads the file with PdfPig for the true page count and page sizes, and renders every page as a
// blank white image of the asked size.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Exceptions;

namespace PdfiumViewer
{
    public class PdfDocument : IDisposable
    {
        private PdfDocument(IList<SizeF> pageSizes)
        {
            PageSizes = pageSizes;
        }

        public int PageCount => PageSizes.Count;

        /// <summary>Size of each page in points (1/72 inch), with the page's rotation applied.</summary>
        public IList<SizeF> PageSizes { get; }

        public static PdfDocument Load(string path)
        {
            return Load(path, null);
        }

        /// <summary>
        /// Reads the page sizes and closes the file again. An encrypted file opened without its
        /// password, or with a wrong one, throws PdfException("Password required or incorrect password").
        /// </summary>
        public static PdfDocument Load(string path, string password)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("PDF file not found", path);
            }

            try
            {
                using (var document = UglyToad.PdfPig.PdfDocument.Open(path, new ParsingOptions { Password = password }))
                {
                    var sizes = new List<SizeF>();
                    for (var number = 1; number <= document.NumberOfPages; number++)
                    {
                        var page = document.GetPage(number);
                        sizes.Add(new SizeF((float)page.Width, (float)page.Height));
                    }

                    return new PdfDocument(sizes);
                }
            }
            catch (PdfDocumentEncryptedException)
            {
                throw new PdfException("Password required or incorrect password");
            }
            catch (Exception ex) when (ex is not PdfException)
            {
                throw new PdfException("Unable to read the PDF file: " + ex.Message, ex);
            }
        }

        /// <summary>A blank page of width x height pixels at the given resolution.</summary>
        public Image Render(int page, int width, int height, float dpiX, float dpiY, PdfRotation rotate, PdfRenderFlags flags)
        {
            CheckPage(page);
            var bitmap = new Bitmap(width, height);
            bitmap.SetResolution(dpiX, dpiY);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
            }
            return bitmap;
        }

        /// <summary>A blank page at the page's own size, scaled from points to the given resolution.</summary>
        public Image Render(int page, float dpiX, float dpiY, bool forPrinting)
        {
            CheckPage(page);
            var size = PageSizes[page];
            return Render(page, (int)Math.Round(size.Width * dpiX / 72), (int)Math.Round(size.Height * dpiY / 72),
                dpiX, dpiY, PdfRotation.Rotate0, PdfRenderFlags.None);
        }

        /// <summary>A print job of one blank sheet per page.</summary>
        public PrintDocument CreatePrintDocument()
        {
            var printDocument = new PrintDocument();
            var next = 0;
            printDocument.BeginPrint += (s, e) => next = 0;
            printDocument.PrintPage += (s, e) =>
            {
                next++;
                e.HasMorePages = next < PageCount;
            };
            return printDocument;
        }

        public void Dispose()
        {
        }

        private void CheckPage(int page)
        {
            if (page < 0 || page >= PageCount)
            {
                throw new ArgumentOutOfRangeException(nameof(page));
            }
        }
    }
}
