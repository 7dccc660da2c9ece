using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AbLog.Commons.Interfaces;
using EverDocCommons.Model.Enums;

namespace EverDocEnvironment.Helper
{
    /// <summary>
    /// The Microsoft Office installation that converts office documents to PDF through automation:
    /// Word for word-processor documents, Excel for workbooks. Each program is looked for once, by
    /// its COM registration, when the environment is made.
    /// </summary>
    public class MicrosoftOfficeEnvironment
    {
        private const string Word = "Word.Application";
        private const string Excel = "Excel.Application";

        private readonly IAbLog _log;

        public MicrosoftOfficeEnvironment(IAbLog log)
        {
            _log = log;

            if (IsInstalled(Word))
                SupportedFileTypes.AddRange(new[] { DocumentType.Doc, DocumentType.Docx, DocumentType.Rtf, DocumentType.Odt });
            if (IsInstalled(Excel))
                SupportedFileTypes.AddRange(new[] { DocumentType.Xls, DocumentType.Xlsx });
        }

        /// <summary>
        /// Empty when neither Word nor Excel was found.
        /// </summary>
        public List<DocumentType> SupportedFileTypes { get; } = new List<DocumentType>();

        /// <summary>
        /// Opens the file read-only in Word or Excel, with the password when one is given, and
        /// exports it as PDF to outputFullPath. A file that the program refuses to open is taken
        /// as locked with a missing or wrong password.
        /// </summary>
        public MicrosoftOfficeConverterResult ConvertToPdf(DocumentType type, string inputFile, string outputFullPath, string password)
        {
            bool isWorkbook = type == DocumentType.Xls || type == DocumentType.Xlsx;
            // Without a password Office would ask for one in a window nobody sees; any password
            // makes a protected file fail to open instead, and is ignored by one that is not.
            string documentPassword = string.IsNullOrEmpty(password) ? "-" : password;
            dynamic application = null;
            dynamic document = null;

            try
            {
                application = Activator.CreateInstance(Type.GetTypeFromProgID(isWorkbook ? Excel : Word));

                try
                {
                    document = isWorkbook
                        ? application.Workbooks.Open(inputFile, 0, true, Type.Missing, documentPassword)
                        : application.Documents.Open(inputFile, false, true, false, documentPassword);
                }
                catch (COMException exception)
                {
                    _log?.Warn($"Document is password-protected. ({inputFile})", exception);
                    return MicrosoftOfficeConverterResult.PasswordProtected;
                }

                // 0 is Excel's xlTypePDF, 17 Word's wdExportFormatPDF.
                if (isWorkbook)
                    document.ExportAsFixedFormat(0, outputFullPath);
                else
                    document.ExportAsFixedFormat(outputFullPath, 17);

                return MicrosoftOfficeConverterResult.Success;
            }
            catch (Exception exception)
            {
                _log?.Error("Microsoft Office conversion failed", exception);
                return MicrosoftOfficeConverterResult.Failure;
            }
            finally
            {
                try
                {
                    document?.Close(false);
                    application?.Quit();
                }
                catch (Exception exception)
                {
                    _log?.Warn("Microsoft Office could not be closed", exception);
                }
            }
        }

        /// <summary>
        /// Any failure (Mono has no COM registry and throws) counts as not installed.
        /// </summary>
        private bool IsInstalled(string progId)
        {
            try
            {
                bool isInstalled = Type.GetTypeFromProgID(progId) != null;
                _log?.Info($"Microsoft Office ({progId}) " + (isInstalled ? "found" : "not found"));
                return isInstalled;
            }
            catch (Exception exception)
            {
                _log?.Info($"Microsoft Office ({progId}) not found", exception);
                return false;
            }
        }
    }
}
