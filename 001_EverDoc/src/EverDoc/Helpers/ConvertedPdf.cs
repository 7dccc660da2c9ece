using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using AbLog.Commons.Interfaces;
using EverDoc.Model.Enums;
using EverDoc.Services;
using EverDocCommons.Model.Enums;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Exceptions;
using ZetaLongPaths;

namespace EverDoc.Helpers
{
    /// <summary>
    /// A document as a PDF file, for its text, its pages, the viewer and the printer. A PDF is used
    /// where it lies. Word, RTF, ODT and Excel documents are converted into a temporary PDF by the
    /// office environment that supports their type; Dispose removes that file. FullPath is null
    /// unless Status is Ready.
    /// </summary>
    public sealed class ConvertedPdf : IDisposable
    {
        private readonly IAbLog _log;
        private string _tempFolder;

        public ConversionStatus Status { get; private set; }

        public string FullPath { get; private set; }

        /// <summary>
        /// Converts at once and blocks until the converter ends. The password opens a protected
        /// PDF, and a protected office document through Microsoft Office; LibreOffice can't be
        /// handed the password.
        /// </summary>
        public ConvertedPdf(IAbLog log, EverDocEnvironmentService environmentService, DocumentType type, string path, string password)
        {
            _log = log;

            if (type == DocumentType.Pdf)
            {
                Status = CanOpenPdf(path, password);
                if (Status == ConversionStatus.Ready)
                    FullPath = path;
            }
            else if (environmentService.MicrosoftOfficeEnvironment.SupportedFileTypes.Contains(type))
            {
                var result = MicrosoftOfficeConverterResult.Unknown;
                Convert(path, target => result = environmentService.MicrosoftOfficeEnvironment.ConvertToPdf(type, path, target, password));
                if (result == MicrosoftOfficeConverterResult.PasswordProtected)
                    Status = ConversionStatus.PasswordProtected;
            }
            else if (IsEncryptedOfficeDocument(type, path))
            {
                // Once a password was given, asking again can't help, as no installed program
                // opens the document with it.
                _log?.Warn($"Document is password-protected. ({path})");
                Status = password == null ? ConversionStatus.PasswordProtected : ConversionStatus.Error;
            }
            else if (environmentService.OpenLibreOfficeEnvironment.SupportedFileTypes.Contains(type))
            {
                Convert(path, target => environmentService.OpenLibreOfficeEnvironment.ConvertToPdf(path, target));
            }
            else
            {
                _log?.Warn($"No office program converts {type} to PDF. ({path})");
                Status = ConversionStatus.Error;
            }
        }

        private ConversionStatus CanOpenPdf(string path, string password)
        {
            try
            {
                using (PdfDocument.Open(path, new ParsingOptions { Password = password }))
                {
                    return ConversionStatus.Ready;
                }
            }
            catch (PdfDocumentEncryptedException)
            {
                _log?.Warn($"Document is password-protected. ({path})");
                return ConversionStatus.PasswordProtected;
            }
            catch (Exception ex)
            {
                // Left to the viewer, which may still open what PdfPig cannot read.
                _log?.Warn($"PDF could not be checked. ({path})", ex);
                return ConversionStatus.Ready;
            }
        }

        private void Convert(string path, Action<string> convertTo)
        {
            // Each conversion has a folder of its own, as the converter keeps its profile and its
            // output beside the target file.
            _tempFolder = ZlpPathHelper.Combine(Path.GetTempPath(), "EverDoc", Guid.NewGuid().ToString());
            ZlpIOHelper.CreateDirectory(_tempFolder);
            string target = ZlpPathHelper.Combine(_tempFolder, Guid.NewGuid() + ".pdf");

            try
            {
                convertTo(target);
            }
            catch (Exception ex)
            {
                _log?.Error($"Error while converting {path} to PDF", ex);
            }

            if (ZlpIOHelper.FileExists(target))
            {
                FullPath = target;
                Status = ConversionStatus.Ready;
            }
            else
            {
                _log?.Warn($"Conversion to PDF gave no file. ({path})");
                Status = ConversionStatus.Error;
            }
        }

        /// <summary>
        /// An encrypted DOCX is stored inside an OLE compound file instead of a ZIP package; an
        /// encrypted ODT names its encryption in the package manifest. Encryption of DOC files is
        /// not looked for.
        /// </summary>
        private bool IsEncryptedOfficeDocument(DocumentType type, string path)
        {
            try
            {
                switch (type)
                {
                    case DocumentType.Docx:
                        using (FileStream stream = File.OpenRead(path))
                        {
                            byte[] signature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
                            var head = new byte[signature.Length];
                            return stream.Read(head, 0, head.Length) == head.Length && head.SequenceEqual(signature);
                        }
                    case DocumentType.Odt:
                        using (ZipArchive package = new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read))
                        {
                            ZipArchiveEntry manifest = package.GetEntry("META-INF/manifest.xml");
                            if (manifest == null)
                                return false;

                            using (var reader = new StreamReader(manifest.Open()))
                            {
                                return reader.ReadToEnd().Contains("encryption-data");
                            }
                        }
                }
            }
            catch (Exception ex)
            {
                // A file that can't be read this way is left to the converter.
                _log?.Warn($"Could not check whether {path} is password-protected", ex);
            }

            return false;
        }

        public void Dispose()
        {
            if (_tempFolder == null)
                return;

            try
            {
                ZlpIOHelper.DeleteDirectory(_tempFolder, true);
                _tempFolder = null;
            }
            catch (Exception ex)
            {
                _log?.Warn($"Temporary PDF folder could not be removed. ({_tempFolder})", ex);
            }
        }
    }
}
