/*
 * Adds files to a data source and to the shared full-text library index, and re-indexes documents
 * marked for rescan. The public AddDocument runs cheap checks first: empty input, ignored names
 * and attributes, extension, support, duplicates and file lock. It then builds a Document and,
 * under one static lock, calls AddToLibraryIndex for a document number and the private AddDocument
 * to record that number in the library map, save the index, save the document and attach tags.
 * AddToLibraryIndex picks a text path by document type, converting Doc, Docx, Rtf and Odt files
 * through ConvertedPdf first. Static helpers flatten paths and directories into a file list.
 */
using AbCommons.Helper;
using AbDefault;
using AbLog.Commons.Interfaces;
using EverDoc.Database;
using EverDoc.Helpers;
using EverDoc.Model;
using EverDoc.Model.Enums;
using EverDoc.View.Controls.InternalMessageBox;
using EverDocCommons.Model;
using EverDocCommons.Model.Enums;
using EverDocEnvironment.Helper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using ZetaLongPaths;
using ZetaLongPaths.Native;

namespace EverDoc.Services
{
  public sealed class DataSourceService : Autofac.IStartable
  {
    /// <summary>
    /// Static, so every instance shares it; held while an index number is obtained and written to
    /// the library map and index, so concurrent adds or rescans cannot interleave those steps.
    /// </summary>
    private static readonly object _libraryLockObject = new object();

    private readonly IAbLog _log;
    private readonly AppSettings _appSettings;
    private readonly EverDocEnvironmentService _everDocEnvironmentService;
    private readonly TextExtractionService _textExtractionService;

    public DataSourceService(IAbLog log, AppSettings appSettings, EverDocEnvironmentService everDocEnvironmentService, TextExtractionService textExtractionService)
    {
      _log = log;
      _appSettings = appSettings;
      _everDocEnvironmentService = everDocEnvironmentService;
      _textExtractionService = textExtractionService;
    }

    public void Start()
    {
      _log?.Debug($"Initializing {nameof(DataSourceService)}...");
    }

    /// <summary>
    /// Returns a status instead of throwing for each early exit; Success is also returned when a
    /// password-protected file is stored without an index entry. overwrite only skips the duplicate
    /// check, and forceOptimizeIndex is passed through to the index save.
    /// </summary>
    public DocumentAddStatus AddDocument(string filename, DataSource dataSource, IEnumerable<Tag> tags, bool overwrite, bool forceOptimizeIndex)
    {
      if (string.IsNullOrWhiteSpace(filename) || dataSource == null)
      {
        _log?.Info($"Error while trying to add document. (1: {filename}, 2: {dataSource != null})");
        return DocumentAddStatus.Ignored;
      }

      // A file that cannot be inspected counts as ignored here, because the string overload
      // returns true on failure.
      if (IgnoreFile(filename))
        return DocumentAddStatus.Ignored;

      string fileExtension = ZlpPathHelper.GetExtension(filename);

      if (string.IsNullOrWhiteSpace(fileExtension))
        return DocumentAddStatus.NoFileTypeFound;

      // The extension, e.g. ".pdf", is parsed to the matching DocumentType; names that match no
      // enum value fail here.
      if (!IsDocumentTypeSupported(fileExtension, out DocumentType documentType))
      {
        _log?.Info($"Not adding unsupported file type ({filename})");
        return DocumentAddStatus.FileTypeNotSupported;
      }

      if (!overwrite && dataSource.HasDocument(filename))
        return DocumentAddStatus.AlreadyExists;

      // Blocks the calling thread for up to ten attempts 500 ms apart while another process holds
      // the file.
      if (!WaitForFile(filename))
      {
        _log?.Info($"File in use by another process. Skipping for this time");
        return DocumentAddStatus.InUse;
      }

      Document doc = Document.FromFile(filename, documentType);

      if (doc == null)
        return DocumentAddStatus.Error;

      lock (_libraryLockObject)
      {
        int docNumber = AddToLibraryIndex(documentType, doc, out bool isPasswordProtected);

        // -1 with the protected flag set is not an error: the document is still stored, just
        // without an index entry.
        if (docNumber == -1 && !isPasswordProtected)
          return DocumentAddStatus.Error;

        // When isPasswordProtected is true, we still want to add the (unindexed) file, so the top should not be a "return"
        AddDocument(dataSource, doc, docNumber, tags, !isPasswordProtected, forceOptimizeIndex);
      }

      return DocumentAddStatus.Success;
    }

    /// <summary>
    /// Always returns true; map failures are only logged. When updateIndex is false
    /// (password-protected files) map and index are left untouched and only the document record,
    /// tags and data source entry are written.
    /// </summary>
    private bool AddDocument(DataSource dataSource, Document doc, int docNumber, IEnumerable<Tag> tags, bool updateIndex, bool forceOptimizeIndex)
    {
      if (updateIndex)
      {
        // A number of -1 skips the map entry, but the index is still saved below.
        if (docNumber > -1 && !_everDocEnvironmentService.LibraryMap.AddDocument(docNumber, doc.FullFilePath))
          _log?.Info($"Error while adding document to HootMap (FilePath: {doc.FullFilePath}, Number: {docNumber}");

        if (forceOptimizeIndex)
        {
          _log?.Info("Optimizing library index...");
          _everDocEnvironmentService.LibraryIndex.OptimizeIndex();
          _log?.Info("Done optimizing library index.");
        }

        _everDocEnvironmentService.LibraryIndex.Save();
      }

      // The data source GUID is set before Save so the saved record carries it.
      doc.DataSourceID = dataSource.Guid;
      doc.Save();

      if (tags != null)
        _everDocEnvironmentService.AddTagsToDocument(doc, tags);

      dataSource.AddDocument(doc);

      return true;
    }

    /// <summary>
    /// Replaces the index entry of an existing document, keyed by its path, and clears its Rescan
    /// flag.
    /// </summary>
    public void RescanDocument(Document document)
    {
      if (!IsDocumentTypeSupported(document, out DocumentType documentType))
        return;

      _log?.Info($"Rescan changed document \"{document.FullFilePath}\" in data source \"{document.DataSourceID}\".");

      // The same lock as AddDocument keeps the index number and the map entry paired.
      lock (_libraryLockObject)
      {
        // Removal by path comes first, then a fresh index call yields a new document number for
        // the map.
        _everDocEnvironmentService.LibraryIndex.RemoveDocument(document.FullFilePath);

        int docNr = AddToLibraryIndex(documentType, document, out bool isPasswordProtected);

        if (docNr > -1 && !isPasswordProtected)
          _everDocEnvironmentService.LibraryMap.AddDocument(docNr, document.FullFilePath);
      }

      // The flag is cleared and persisted even when indexing returned -1 or the file was
      // password-protected.
      document.Rescan = false;
      DbDocumentOperations.Update(document);
    }

    /// <summary>
    /// Returns the index's document number, or -1 on any exception, on a conversion that is not
    /// Ready, or for a type not listed in the switch. Sets document.Pages as a side effect for most
    /// types; only the conversion path can report isPasswordProtected.
    /// </summary>
    private int AddToLibraryIndex(DocumentType documentType, Document document, out bool isPasswordProtected)
    {
      int documentNumber = -1;
      isPasswordProtected = false;

      try
      {
        switch (documentType)
        {
          case DocumentType.Pdf:
            documentNumber = _everDocEnvironmentService.LibraryIndex.Index(new hOOt.Document(new ZlpFileInfo(document.FullFilePath), _textExtractionService.GetTextFromDocument(_everDocEnvironmentService, document, _appSettings.OcrEmbeddedImages)), false);
            document.Pages = PdfUtilities.GetPageCount(_log, document.FullFilePath);
            break;
          case DocumentType.Doc:
          case DocumentType.Docx:
          case DocumentType.Rtf:
          case DocumentType.Odt:
            {
              using ConvertedPdf converted = new ConvertedPdf(_log, _everDocEnvironmentService, documentType, document.FullFilePath, document.PasswordSecured ? document.Password : null);
              switch (converted.Status)
              {
                case ConversionStatus.Ready:
                  // Text and page count come from the converted PDF, but the index entry is keyed
                  // by the original file path.
                  documentNumber = _everDocEnvironmentService.LibraryIndex.Index(new hOOt.Document(new ZlpFileInfo(document.FullFilePath), _textExtractionService.GetTextFromDocument(DocumentType.Pdf, converted.FullPath, _appSettings.OcrEmbeddedImages)), false);
                  document.Pages = PdfUtilities.GetPageCount(_log, converted.FullPath);
                  break;
                // Only this case sets the protected flag. Any other status that is not Ready
                // leaves documentNumber at -1, which counts as an error.
                case ConversionStatus.PasswordProtected:
                  isPasswordProtected = true;
                  break;
              }

              break;
            }
          case DocumentType.Xls:
          case DocumentType.Xlsx:
            documentNumber = _everDocEnvironmentService.LibraryIndex.Index(new hOOt.Document(new ZlpFileInfo(document.FullFilePath), _textExtractionService.GetTextFromDocument(_everDocEnvironmentService, document, _appSettings.OcrEmbeddedImages)), false);
            // For spreadsheets Pages holds the table count from ExcelUtilities, not a printed page
            // count.
            document.Pages = ExcelUtilities.GetTableCount(_log, document.FullFilePath, document.Password);
            break;
          // Images are passed with OCR of embedded images turned off; their own text is read by
          // OCR in TextExtractionService.
          case DocumentType.Jpg:
          case DocumentType.Jpeg:
          case DocumentType.Bmp:
          case DocumentType.Gif:
          case DocumentType.Png:
            documentNumber = _everDocEnvironmentService.LibraryIndex.Index(new hOOt.Document(new ZlpFileInfo(document.FullFilePath), _textExtractionService.GetTextFromDocument(_everDocEnvironmentService, document, false)), false);
            document.Pages = 1;
            break;
          // Txt leaves Pages unchanged.
          case DocumentType.Txt:
            documentNumber = _everDocEnvironmentService.LibraryIndex.Index(new hOOt.Document(new ZlpFileInfo(document.FullFilePath), _textExtractionService.GetTextFromDocument(_everDocEnvironmentService, document, false)), false);
            break;
        }
      }
      catch (OutOfMemoryException oomException)
      {
        // Example: a 52,428,800-byte file gives 52428800 / 1024 / 1024 = 50 by long division,
        // logged as 50.00 MB; fractions of a megabyte are dropped before formatting.
        long memoryUsage = Process.GetCurrentProcess()?.PrivateMemorySize64 ?? 0;
        long fileSize = new ZlpFileInfo(document.FullFilePath).Length;

        _log?.Error($"Out of memory while adding/rescanning document:\nPath: {document.FullFilePath}\nDocType: {documentType}\nFile size: {fileSize / 1024 / 1024:N2} MB\nMemory usage: {memoryUsage / 1024 / 1024:N2} MB", oomException);

        // BeginInvoke queues the message box on the UI dispatcher, so this method returns -1
        // without waiting for the user.
        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
         {
           EverDocIMessageBox.Show(AbstractApplication.Language.GetTranslation("EverDoc.OutOfMemoryError"), IMessageBoxImage.Error, MessageBoxButton.OK, null);
         }));

        return -1;
      }
      catch (Exception ex)
      {
        _log?.Error($"Error while adding/rescanning document. (Path: {document.FullFilePath}, DocType: {documentType}", ex);

        return -1;
      }

      return documentNumber;
    }

    public bool IsDocumentTypeSupported(DocumentType documentType)
    {
      return _everDocEnvironmentService.TextProcessors.SupportedDocumentTypes.Contains(documentType);
    }

    public bool IsDocumentTypeSupported(Document document, out DocumentType documentType)
    {
      documentType = DocumentType.None;

      try
      {
        documentType = (DocumentType)document.Type;

        return IsDocumentTypeSupported(documentType);
      }
      catch (Exception ex)
      {
        _log?.Info($"Error adding document: '{document.FullFilePath}'. Message: {ex.Message}");

        return false;
      }
    }

    public bool IsDocumentTypeSupported(string extension, out DocumentType documentType)
    {
      documentType = DocumentType.None;

      try
      {
        // Substring(1) drops the leading dot, so ".PDF" becomes "PDF" and parses
        // case-insensitively to DocumentType.Pdf; an unknown name or an empty string throws and
        // ends in the catch with None.
        documentType = (DocumentType)Enum.Parse(typeof(DocumentType), extension.Substring(1), true);

        return IsDocumentTypeSupported(documentType);
      }
      catch (Exception ex)
      {
        _log?.Info($"Error adding document: '{extension}'. {ex.Message}");
        documentType = DocumentType.None;

        return false;
      }
    }

    /// <summary>
    /// Ignores system, hidden and temporary files, files named exactly log.txt (case-sensitive),
    /// .tmp files in any case and names starting with .~lock or ~$. If the attributes cannot be
    /// read the file is not ignored.
    /// </summary>
    public bool IgnoreFile(ZlpFileInfo fileInfo)
    {
      try
      {
        bool systemFile = fileInfo.Attributes.HasFlag(FileAttributes.System);
        bool hiddenFile = fileInfo.Attributes.HasFlag(FileAttributes.Hidden);
        bool tempFile = fileInfo.Attributes.HasFlag(FileAttributes.Temporary);
        bool isLogFile = fileInfo.Name.Equals("log.txt");
        bool isTmpFile = fileInfo.Extension.ToLower().Equals(".tmp");
        bool isLock = fileInfo.Name.StartsWith(".~lock");
        bool isLibreLock = fileInfo.Name.StartsWith("~$");

        return systemFile
               || hiddenFile
               || tempFile
               || isLogFile
               || isLock
               || isTmpFile
               || isLibreLock;
      }
      catch (Exception ex)
      {
        _log?.Info($"Could not check file: {fileInfo.FullName}. Message: {ex.Message}");

        return false;
      }
    }

    /// <summary>
    /// Unlike the ZlpFileInfo overload, a failure here makes the file ignored.
    /// </summary>
    public bool IgnoreFile(string fullPath)
    {
      try
      {
        return IgnoreFile(new ZlpFileInfo(fullPath));
      }
      catch (Exception ex)
      {
        _log?.Error($"Exception while checking for ignored file ({fullPath})", ex);

        return true;
      }
    }

    /// <summary>
    /// Wait up to 5 seconds for the file to be available.
    /// </summary>
    public bool WaitForFile(string fullPath)
    {
      // Each try opens the file with FileShare.None and reads one byte; success leaves the loop.
      // Ten failures with 500 ms pauses between them (nine pauses, about 4.5 s of sleeping) return
      // false.
      int tryCount = 0;

      while (true)
      {
        tryCount++;
        try
        {
          using (var fileHandle = ZlpIOHelper.CreateFileHandle(fullPath, CreationDisposition.OpenExisting, FileAccess.GenericRead, FileShare.None, false))
          {
            using (var fileStream = new System.IO.FileStream(fileHandle, System.IO.FileAccess.ReadWrite, 100))
            {
              fileStream.ReadByte();
              break;
            }
          }
        }
        catch (Exception ex)
        {
          _log?.Info($"WaitForFile {fullPath} failed to get an exclusive lock");

          if (tryCount == 10)
          {
            _log?.Warn($"WaitForFile {fullPath} giving up after 10 tries: {ex}");

            return false;
          }

          Thread.Sleep(500);
        }
      }

      return true;
    }

    /// <summary>
    /// Paths that exist neither as file nor as directory are skipped without logging. For a
    /// directory, files of all nested subdirectories come before its own files; duplicates from
    /// overlapping inputs are kept.
    /// </summary>
    public static IEnumerable<ZlpFileInfo> ExtractFilesFromDirectories(IEnumerable<string> paths)
    {
      List<ZlpFileInfo> retVal = new List<ZlpFileInfo>();

      foreach (string path in paths)
      {
        if (ZlpIOHelper.FileExists(path) || ZlpIOHelper.DirectoryExists(path))
        {
          FileAttributes fileAttribs = ZlpIOHelper.GetFileAttributes(path);
          if (fileAttribs.HasFlag(FileAttributes.Directory))
          {
            ZlpDirectoryInfo zlpDirInfo = new ZlpDirectoryInfo(path);

            retVal.AddRange(ExtractFilesFromDirectories(zlpDirInfo.GetDirectories()));
            retVal.AddRange(zlpDirInfo.GetFiles());
          }
          else
          {
            retVal.Add(new ZlpFileInfo(path));
          }
        }
      }

      return retVal;
    }

    /// <summary>
    /// Recurses depth-first through each directory's subdirectories, so the depth is bounded only
    /// by the directory tree.
    /// </summary>
    public static IEnumerable<ZlpFileInfo> ExtractFilesFromDirectories(ZlpDirectoryInfo[] directories)
    {
      List<ZlpFileInfo> retVal = new List<ZlpFileInfo>();

      foreach (ZlpDirectoryInfo zlpDirInfo in directories)
      {
        retVal.AddRange(ExtractFilesFromDirectories(zlpDirInfo.GetDirectories()));
        retVal.AddRange(zlpDirInfo.GetFiles());
      }

      return retVal;
    }
  }
}
