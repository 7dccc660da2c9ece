/*
 * Turns documents into plain text for indexing: PDFs through PdfUtilities with the shared
 * Tesseract engine, Doc, Docx, Rtf and Odt after conversion to PDF, spreadsheets through
 * ExcelUtilities, images by OCR and text files by reading them. One TesseractEngine is built in
 * Start, and every path that passes it to a helper takes _engineLock first, so OCR calls run one
 * at a time. The second overload serves callers that already hold a PDF path, such as
 * AddToLibraryIndex after a conversion.
 */
using AbCommons.Helper;
using AbLog.Commons.Interfaces;
using EverDoc.Helpers;
using EverDoc.Model;
using EverDoc.Model.Enums;
using EverDocCommons.Model.Enums;
using EverDocEnvironment.Helper;
using System;
using System.Drawing;
using System.Text;
using Tesseract;
using ZetaLongPaths;

namespace EverDoc.Services
{
  public sealed class TextExtractionService : Autofac.IStartable
  {
    private TesseractEngine _engine;
    private readonly IAbLog _log;
    private readonly object _engineLock = new object();

    public TextExtractionService(IAbLog log)
    {
      _log = log;
    }

    public void Start()
    {

      lock (_engineLock)
      {
        InitTesseractEngine();
      }
    }

    private void InitTesseractEngine()
    {
      string tessPath = ZlpPathHelper.Combine(ApplicationPathHelper.GetApplicationPath(), "Assets", "TessData");
      _log.Info($"Initializing Tesseract ({tessPath})");

      // "eng+deu" loads the English and German trained data from Assets/TessData.
      _engine = new TesseractEngine(tessPath, "eng+deu");

      _log.Info($"Done initializing Tesseract.");
    }

    /// <summary>
    /// Returns null for a failed conversion, an unlisted type or an image read error; an
    /// OutOfMemoryException from the image path propagates to the caller.
    /// </summary>
    public string GetTextFromDocument(EverDocEnvironmentService everDocEnvironmentService, Document doc, bool ocrEmbeddedImages)
    {
      DocumentType documentType = (DocumentType)doc.Type;

      switch (documentType)
      {
        case DocumentType.Pdf:
          lock (_engineLock)
          {
            return PdfUtilities.GetTextFromDocument(_log, doc.FullFilePath, ocrEmbeddedImages, _engine);
          }
        case DocumentType.Doc:
        case DocumentType.Docx:
        case DocumentType.Rtf:
        case DocumentType.Odt:
          {
            using ConvertedPdf converted = new ConvertedPdf(_log, everDocEnvironmentService, documentType, doc.FullFilePath, doc.PasswordSecured ? doc.Password : null);

            if (converted.Status == ConversionStatus.Ready)
            {
              lock (_engineLock)
              {
                return PdfUtilities.GetTextFromDocument(_log, converted.FullPath, ocrEmbeddedImages, _engine);
              }
            }
          }
          return null;
        case DocumentType.Xls:
        case DocumentType.Xlsx:
          {
            return ExcelUtilities.GetText(_log, doc.FullFilePath, doc.Password);
          }
        case DocumentType.Jpg:
        case DocumentType.Jpeg:
        case DocumentType.Bmp:
        case DocumentType.Gif:
        case DocumentType.Png:
          lock (_engineLock)
          {
            try
            {
              try
              {
                // If the Bitmap constructor throws OutOfMemoryException, the image is loaded again
                // through ImageHelper and converted to a Bitmap before OCR.
                using (var image = new Bitmap(doc.FullFilePath))
                {
                  return ImageHelper.GetTextFromImage(_log, _engine, image);
                }
              }
              catch (OutOfMemoryException)
              {
                _log?.Warn("OutOfMemoryException while getting image from file. Trying to re-encode as BMP and load again...");

                using (var image = ImageHelper.BitmapImage2Bitmap(ImageHelper.FromFile(doc)))
                {
                  return ImageHelper.GetTextFromImage(_log, _engine, image);
                }
              }
            }
            catch (OutOfMemoryException)
            {
              // Out-of-memory errors, including one from the second load, go to the caller, where
              // AddToLibraryIndex logs sizes and alerts the user; any other error yields null.
              throw;
            }
            catch (Exception ex)
            {
              _log?.Error($"Error while getting image from file {doc.FullFilePath}", ex);
              return null;
            }
          }
        case DocumentType.Txt:
          // Text files are read without the engine lock; a decoding failure triggers one retry
          // with code page 1252.
          try
          {
            return ZlpIOHelper.ReadAllText(doc.FullFilePath);
          }
          catch (DecoderFallbackException)
          {
            // For some reason, this (ANSI) Encoding works here, but no other more suitable Encoding...
            return ZlpIOHelper.ReadAllText(doc.FullFilePath, Encoding.GetEncoding(1252));
          }
      }

      return null;
    }

    /// <summary>
    /// Only Pdf is handled; every other type returns null.
    /// </summary>
    public string GetTextFromDocument(DocumentType documentType, string fullFilePath, bool ocrEmbeddedImages)
    {
      switch (documentType)
      {
        case DocumentType.Pdf:
          lock (_engineLock)
          {
            return PdfUtilities.GetTextFromDocument(_log, fullFilePath, ocrEmbeddedImages, _engine);
          }
      }

      return null;
    }
  }
}
