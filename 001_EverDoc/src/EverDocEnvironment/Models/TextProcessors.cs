using System.Collections.Generic;
using System.Linq;
using EverDocCommons.Model.Enums;

namespace EverDocEnvironment.Models
{
    /// <summary>
    /// The document types whose text the program can read. PDF, text, images and spreadsheets are
    /// read without an office program, so they are supported whatever is installed; the types an
    /// office converter turns into PDF come in through the constructor.
    /// </summary>
    public class TextProcessors
    {
        private static readonly DocumentType[] TypesWithoutConverter =
        {
            DocumentType.Pdf,
            DocumentType.Txt,
            DocumentType.Xls,
            DocumentType.Xlsx,
            DocumentType.Jpg,
            DocumentType.Jpeg,
            DocumentType.Bmp,
            DocumentType.Gif,
            DocumentType.Png
        };

        /// <summary>
        /// Each member's name is the file extension of its type.
        /// </summary>
        public List<DocumentType> SupportedDocumentTypes { get; }

        public TextProcessors(IEnumerable<DocumentType> supportedTypes)
        {
            SupportedDocumentTypes = TypesWithoutConverter.Union(supportedTypes).ToList();
        }
    }
}
