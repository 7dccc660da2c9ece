/*
 * Describes the office suite used for conversion: the document types it accepts, whether it is
 * installed, and which suite it is, all read from OpenLibreOfficeUtilities. Version reports
 * OpenOffice until IsInstalled has run detection, because both flags start false; it also reports
 * OpenOffice when nothing is found.
 */
using System.Collections.Generic;
using Everdoc.Models.Enums;


namespace Everdoc.Utils.Environment
{
    public class OpenLibreOfficeEnvironment
    {
        private List<DocumentType> _supportedFileTypes;


        public List<DocumentType> SupportedFileTypes
        {
            get
            {
                if (_supportedFileTypes != null)
                    return _supportedFileTypes;
                _supportedFileTypes = new List<DocumentType>();
                _supportedFileTypes.AddRange(new List<DocumentType>
				{
					DocumentType.Doc,
					DocumentType.Docx,
					DocumentType.Rtf,
					DocumentType.Odt
				});

                return _supportedFileTypes;
            }
        }

        public bool IsInstalled
        {
            get
            {
                return OpenLibreOfficeUtilities.IsInstalled;
            }
        }

        public string Version
        {
            get
            {
                return OpenLibreOfficeUtilities.IsLibreOffice ? "LibreOffice" : "OpenOffice";
            }
        }
    }
}
